using System;
using System.Collections.Generic;
using System.Threading;
using Modes.BusinessLogic;

namespace Modes.MdModules
{
    /// <summary>
    /// Модуль проверок объектов генерации (подключаемый).
    /// </summary>
    public interface ICheck
    {
        event EventHandler<CheckEventArgs> GenObjectChecked;

        IList<CheckResult> CheckGenObject(IGenObject genObj, int? timeIndex = null);

        IList<CheckResult> CheckGenObjects(IEnumerable<IGenObject> rootObjects, bool ignoreCheckFlags = false, CancellationToken? cTocken = null);
    }

    /// <summary>
    /// Модуль дорасчетов объектов генерации (подключаемый).
    /// </summary>
    public interface ICalc
    {
        event EventHandler<CalcEventArgs> GenObjectCalculated;

        void Calculate(IEnumerable<IGenObject> rootObjects, bool ignoreCalcFlags = false, CancellationToken? cTocken = null);

        void Calculate(IGenObject genObj);
    }

    /// <summary>
    /// Модуль автозаполнения: значения параметров, выводимые из значения одного параметра.
    /// </summary>
    public interface IAutoFill
    {
        IDictionary<string, object> GetValues(IGenObject obj, string parameterName, object parameterValue);
    }

    /// <summary>
    /// Объект проверен.
    /// </summary>
    public class CheckEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Объект рассчитан.
    /// </summary>
    public class CalcEventArgs : EventArgs
    {
    }
}
