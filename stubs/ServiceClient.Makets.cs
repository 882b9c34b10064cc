// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Makets.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
    public partial class ServiceClient
    {
        public ResultOperation SaveOriginal(DateTime dtTarget, int type, int idGate, DateTime dt, byte[] data, byte[] soResponse, string sender)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ImportOriginal(DateTime dtTarget, int type, DateTime dt, byte[] data, byte[] soResponse, Guid importer, Guid autor, int autorNumber)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ImportOriginalData(int id)
        {
            throw new NotImplementedException();
        }

        public string[] CurrentCL()
        {
            throw new NotImplementedException();
        }

        public string GetMaketOriginal(DateTime dtTarget, OriginalStorageType type, DateTime dt)
        {
            throw new NotImplementedException();
        }

        public void SetGateMaketAnswers(Guid[] mridMakets, string[] answers, string[] comments)
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetMaket53500(MaketListDataSet makets)
        {
            throw new NotImplementedException();
        }

        public ResultOperation AcceptMaket53500(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept)
        {
            throw new NotImplementedException();
        }

        public ResultOperation CancelAcceptMaket53500(Guid maketUid)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ChangeMaketStatePosted53500(Guid maketUid, StatePosted newStatePosted, string causeChangeState)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ChangeMaketStateProceed53500(Guid maketUid, StateProceed newStateProceed)
        {
            throw new NotImplementedException();
        }

        public Guid? GetLastMaketByParam(string clientId, int task, DateTime dtTarget, int maketFolder)
        {
            throw new NotImplementedException();
        }

        public string[] GetStationUnSendMaketByDate(DateTime dtTarget, int task, int? idArea)
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetMaketOffLine(MaketListDataSet makets)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DeleteMaketOffLine(Guid[] makets, ModelType modelType)
        {
            throw new NotImplementedException();
        }

        public MaketMaketOffLineCross[] GetMaketMaketOffLineCross(Guid[] maketsUid)
        {
            throw new NotImplementedException();
        }

        public ResultOperation AcceptMaketOffLine(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept)
        {
            throw new NotImplementedException();
        }

        public ResultOperation CancelAcceptMaketOffLine(Guid maketUid)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ChangeMaketStateProceedOffLine(Guid maketUid, StateProceed newStateProceed)
        {
            throw new NotImplementedException();
        }

        public MaketListDataSet GetMaketHeaders(ModelType modelType, Guid[] makets)
        {
            throw new NotImplementedException();
        }

        public void UpdateMakets(ModelType modelType, MaketListDataSet makets, Guid[] deletedMakets, string author)
        {
            throw new NotImplementedException();
        }
    }
}
