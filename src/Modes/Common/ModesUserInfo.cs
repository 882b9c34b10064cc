using System;
using System.Collections.Generic;
using System.Linq;

namespace Modes.Common
{
    /// <summary>
    /// Текущий пользователь: учетные данные, роли, контролируемые станции и роли,
    /// исключенные по отдельным станциям (ключ - внутренний номер станции, значения - имена ролей).
    /// </summary>
    public class ModesUserInfo
    {
        public ModesUserInfo()
        {
            Roles = new List<AuthRoles>();
            ControlledStations = new List<int>();
            ExcludeRoles = new Dictionary<int, List<string>>();
        }

        public string Login { get; set; }

        public int UserId { get; set; }

        public Guid UserUid { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Guid SqlDataBaseUID { get; set; }

        public List<AuthRoles> Roles { get; set; }

        public List<int> ControlledStations { get; set; }

        public Dictionary<int, List<string>> ExcludeRoles { get; set; }

        public IEnumerable<AuthRoles> GetAllRoles()
        {
            return Roles.ToList();
        }

        public bool IsRoles(AuthRoles role)
        {
            return Roles.Contains(role);
        }

        /// <summary>
        /// The user has the role, controls the station and the role is not excluded for it.
        /// </summary>
        public bool IsRoles(int inner, AuthRoles role)
        {
            if (!IsRoles(role) || !ControlledStations.Contains(inner))
                return false;
            List<string> excluded;
            return !(ExcludeRoles.TryGetValue(inner, out excluded) && excluded != null && excluded.Contains(ModesUtils.AuthRolesEnumToString(role)));
        }

        /// <summary>
        /// Right to work on the station at the given planning task (ГДП, ДНП, otherwise макет 53500).
        /// </summary>
        public bool IsRoles(int inner, ModesTaskType task)
        {
            AuthRoles role = task == ModesTaskType.GDP ? AuthRoles.GDP : (task == ModesTaskType.DNP ? AuthRoles.DNP : AuthRoles.Maket53500);
            return IsRoles(inner, role);
        }
    }
}
