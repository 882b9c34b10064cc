/*
 * Each method returns the enum member's name exactly as Enum.ToString() gives it, with no
 * translation or lookup, so a value that matches no defined member comes back as its digits.
 */
using Modes.Common;
using Modes.DataAccess;

namespace Modes
{
    /// <summary>
    /// Текстовые представления перечислений для сообщений и карточек пользователей.
    /// </summary>
    public static class ModesUtils
    {
        public static string ModesTaskToString(ModesTaskType task)
        {
            return task.ToString();
        }

        public static string StatePostedToString(StatePosted state)
        {
            return state.ToString();
        }

        public static string StateProceedToString(StateProceed state)
        {
            return state.ToString();
        }

        public static string AuthRolesEnumToString(AuthRoles role)
        {
            return role.ToString();
        }
    }
}
