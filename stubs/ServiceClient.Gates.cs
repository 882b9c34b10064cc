// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Gates.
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
        public void GenerateEvent(MEvent newEvent)
        {
            throw new NotImplementedException();
        }

        public EventsDataSet GetEventsByFilter(int[] idsEvent, EventRequestType requestType, DateTime dtFrom, DateTime dtTo)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ExportDataToCK(DateTime date, ExportToCKDataType exportType, string clientId, int[] types)
        {
            throw new NotImplementedException();
        }

        public GateConnectionParam[] GetConnectionParams()
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetConnectionParams(GateConnectionParam[] modifed, int[] removed)
        {
            throw new NotImplementedException();
        }

        public GateWay[] GetGates()
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetGates(GateWay[] modifedGates, int[] removed)
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetActualVersion()
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetBackVersionByDay(DateTime dt, string clientId)
        {
            throw new NotImplementedException();
        }

        public void SetAccComplete(GateTaskVersion[] task)
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetAccToSend(string avalibleClientIdfiltre)
        {
            throw new NotImplementedException();
        }

        public CertificateDescriptor[] GetServerSertificates()
        {
            throw new NotImplementedException();
        }

        public List<ReportDef> GetReportDefinitions()
        {
            throw new NotImplementedException();
        }

        public void ChangeReportDefinition(ref ReportDef reportDef)
        {
            throw new NotImplementedException();
        }

        public Stream GenerateReport(string reportType, ReportDef reportDef)
        {
            throw new NotImplementedException();
        }

        public ReportDef AddReport(string name, byte[] report)
        {
            throw new NotImplementedException();
        }

        public void RemoveReport(int reportId)
        {
            throw new NotImplementedException();
        }

        public void ChangeReportDescription(int reportId, string description)
        {
            throw new NotImplementedException();
        }

        public void ChangeReportMacros(int reportId, string macros)
        {
            throw new NotImplementedException();
        }

        public List<ScheduleItem> GetSchedule()
        {
            throw new NotImplementedException();
        }

        public DateTime GetScheduleVersion()
        {
            throw new NotImplementedException();
        }

        public IEventCategoryCollecton EventCategoryCollection
        {
            get { throw new NotImplementedException(); }
        }
    }
}
