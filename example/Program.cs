/*
 * Command-line example that connects with the server, user and password from its arguments, prints
 * the server name and user, then each data layer with its task description and closing offset,
 * then the layer in force for tomorrow in each synchronous zone of the local control center.
 * ModesAggregateApiFactory.Initialize has to run before GetAggregateApi, and Disconnect sits in a
 * finally block so it also runs when a call fails.
 */
using System;
using Modes;
using Modes.BusinessLogic;

namespace Modes.Example
{
    /// <summary>
    /// Подключается к серверу, печатает слои, действующий слой и диспетчерский центр, отключается.
    /// Аргументы: сервер пользователь пароль.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // UTF-8 without a byte-order mark, so Cyrillic text prints correctly and no BOM bytes
            // come before the output.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);
            // Exactly three arguments are required; any other count prints usage and exits with
            // code 1.
            if (args.Length != 3)
            {
                Console.WriteLine("Example.exe <server> <user> <password>");
                return 1;
            }
            // Initialize runs before the try block, so if it throws, Disconnect is never called.
            ModesAggregateApiFactory.Initialize(args[0], args[1], args[2], true, false);
            try
            {
                var api = ModesAggregateApiFactory.GetAggregateApi();
                Console.WriteLine("Сервер: {0}, пользователь: {1}", api.ServerName, api.UserInfoRoles.Name);

                Console.WriteLine("Слои данных:");
                foreach (ModesLayer layer in api.GetLayers())
                {
                    Console.WriteLine("  {0} {1}: задача {2}, закрытие {3} мин от начала суток", layer.Id, layer.Name, api.GetTaskDescription(layer.IdTask), layer.OffsetSystem);
                }

                // Midnight of the next UTC day: any time during one UTC day gives 00:00 of the
                // following day.
                DateTime day = DateTime.UtcNow.Date.AddDays(1);
                Console.WriteLine("Диспетчерский центр, синхронные зоны:");
                foreach (var area in api.GetLocalCCInfo().Areas)
                {
                    ModesLayer current = api.GetCurrentLayer(day, (int)area.Id, LayerOffset.Current);
                    // GetCurrentLayer can return null, which is printed as "(нет)".
                    Console.WriteLine("  зона {0}: на сутки {1:d} действует слой {2}", (int)area.Id, day, current == null ? "(нет)" : current.Name);
                }
            }
            finally
            {
                ModesAggregateApiFactory.Disconnect();
            }
            return 0;
        }
    }
}
