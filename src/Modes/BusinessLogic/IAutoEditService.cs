using System;
using Modes.DataAccess;
using Modes.MdModules;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Поставщик модулей автозаполнения (общего и локального) на сутки.
    /// </summary>
    public interface IAutoEditService
    {
        IAutoFill GetAutofill(ModelType modelType, DateTime dt, bool isLocal);
    }
}
