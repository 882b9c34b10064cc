using System.Linq;
using Modes.Common;
using Modes.DataAccess;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Доступ к карточке текущего пользователя подключения.
    /// </summary>
    public class AccessRightRepository
    {
        /// <summary>
        /// Карточка пользователя, под которым подключен фасад; null, если подключения нет.
        /// </summary>
        public CardUser GetCurrentUser()
        {
            IAggregateApi api = ModesAggregateApiFactory.GetAggregateApi();
            if (api == null || api.UserInfoRoles == null)
            {
                return null;
            }

            CardUser[] users = api.GetUsersByLogin(new[] { api.UserInfoRoles.Login });
            return users == null ? null : users.FirstOrDefault();
        }
    }
}
