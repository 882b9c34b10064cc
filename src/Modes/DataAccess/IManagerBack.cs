using System;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Версии макетов обратного хода.
    /// </summary>
    public interface IManagerBack
    {
        GateTaskVersion[] GetVersions(DateTime dt);
    }
}
