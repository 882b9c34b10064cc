using System;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Список макетов в базе данных.
    /// </summary>
    public class ManagerMaketList : IManagerMaketList
    {
        private readonly Database _database;
        private readonly ModelType _modelType;
        private readonly string _login;

        public ManagerMaketList(Database database, ModelType modelType, string login)
        {
            _database = database;
            _modelType = modelType;
            _login = login;
        }

        public static StatePosted ConvertMaketStateToStatePosted(int state)
        {
            throw new NotImplementedException();
        }

        public static StateProceed ConvertMaketStateToStateProceed(int state)
        {
            throw new NotImplementedException();
        }

        public static int ConvertMaketStateToInt(StatePosted statePosted, StateProceed stateProceed)
        {
            throw new NotImplementedException();
        }

        public MaketListDataSet GetMaketHeaders(params Guid[] makets)
        {
            throw new NotImplementedException();
        }

        public MaketListDataSet GetMaketHeaders(DateTime dtFrom, DateTime dtTo)
        {
            throw new NotImplementedException();
        }

        public MaketListDataSet GetMakets(Guid[] makets, bool withData)
        {
            throw new NotImplementedException();
        }

        public void UpdateMakets(MaketListDataSet makets, Guid[] deletedMakets, string author)
        {
            throw new NotImplementedException();
        }

        public void SetMaketGateAnswer(Guid maketUid, string answer, string comment)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Макеты, созданные или измененные в автономной работе с указанного момента.
        /// </summary>
        public MaketListDataSet GetMaketForSync(DateTime dtStart)
        {
            throw new NotImplementedException();
        }
    }
}
