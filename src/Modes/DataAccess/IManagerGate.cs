namespace Modes.DataAccess
{
    /// <summary>
    /// Шлюзы и параметры подключения к ним.
    /// </summary>
    public interface IManagerGate
    {
        GateConnectionParam[] GetConnectionParams();

        GateWay[] GetGates();

        GateInteractionOptions GetGateOptions();
    }
}
