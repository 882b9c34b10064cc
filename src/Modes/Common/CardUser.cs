/*
 * Describes a user. Identity and account fields are fixed by the constructor. Roles, controlled
 * stations and per-station excluded roles start empty and grow only through Add methods, which
 * skip values already present.
 */
using System;
using System.Collections.Generic;

namespace Modes.Common
{
    /// <summary>
    /// Карточка пользователя: роли, контролируемые станции и исключённые роли по станциям.
    /// </summary>
    public class CardUser
    {
        public CardUser(string login, int userId, string name, string description, string email, string phone,
            string passwordHash, DateTime? lastLogin, bool isBlocked)
        {
            Login = login;
            UserId = userId;
            Name = name;
            Description = description;
            Email = email;
            Phone = phone;
            PasswordHash = passwordHash;
            LastLogin = lastLogin;
            IsBlocked = isBlocked;
            // The collections are created here, so the Add methods and readers never see null.
            Roles = new List<string>();
            ControlledStations = new List<int>();
            ExcludeRoles = new Dictionary<int, List<string>>();
        }

        public string Login { get; private set; }

        public int UserId { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string Email { get; private set; }

        public string Phone { get; private set; }

        public string PasswordHash { get; private set; }

        public DateTime? LastLogin { get; private set; }

        public bool IsBlocked { get; private set; }

        public List<string> Roles { get; private set; }

        public List<int> ControlledStations { get; private set; }

        /// <summary>
        /// Исключённые роли: внутренний код станции -> имена ролей.
        /// </summary>
        public Dictionary<int, List<string>> ExcludeRoles { get; private set; }

        public void AddRole(string role)
        {
            // List.Contains compares strings case-sensitively, so "GDP" and "gdp" are kept as two
            // roles. The check is linear in the number of roles.
            if (!Roles.Contains(role))
                Roles.Add(role);
        }

        public void AddControlledStation(int inner)
        {
            // Station codes are deduplicated the same way; the order of first addition is kept.
            if (!ControlledStations.Contains(inner))
                ControlledStations.Add(inner);
        }

        public void AddExcludeRole(int inner, string role)
        {
            List<string> roles;
            // A station's list is created on its first excluded role. For example, calling
            // AddExcludeRole(7, "GDP") twice leaves ExcludeRoles holding 7 -> ["GDP"].
            if (!ExcludeRoles.TryGetValue(inner, out roles))
            {
                roles = new List<string>();
                ExcludeRoles.Add(inner, roles);
            }
            if (!roles.Contains(role))
                roles.Add(role);
        }
    }

    /// <summary>
    /// Роль пользователя.
    /// </summary>
    public class CardRole
    {
        public CardRole(string name, string description)
        {
            // Both values are stored as given, without checks.
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Имя роли (как в AuthRoles).
        /// </summary>
        public string Name { get; private set; }

        public string Description { get; private set; }
    }
}
