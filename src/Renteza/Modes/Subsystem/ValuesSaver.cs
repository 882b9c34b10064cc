/*
 * Writes one SavingRequest to the model as a single bulk load on behalf of the current user.
 * CreateEditRequest flattens every object's values into one bulk item each. The items target the
 * request's date, layer and sync zone in the plan model, using the operative-model source. Save
 * raises an exception when the editor reports that the load did not complete.
 */
using System.Collections.Generic;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using ValueSource = Modes.BusinessLogic.ValueSource;

namespace Renteza.Modes.Subsystem
{
    internal sealed class ValuesSaver : IValuesSaver
    {
        private readonly ModelType m_modelType = ModelType.PlanModel;
        private readonly ValueSource m_valueSource = ValueSource.OperativeModel;


        private AccessRightRepository m_accessRightRepository;
        private ICommonModelEditor m_commonModelEditor;

        public ValuesSaver(AccessRightRepository accessRightRepository, ICommonModelEditor commonModelEditor)
        {
            m_commonModelEditor = commonModelEditor;
            m_accessRightRepository = accessRightRepository;
        }

        public void Save(SavingRequest request)
        {
            var user = m_accessRightRepository.GetCurrentUser();
            var editRequest = CreateEditRequest(request);

            var res = m_commonModelEditor.BulkLoad(editRequest, user);
            // A failed load surfaces as an InvalidOperationException carrying the editor's
            // message; on success nothing is returned.
            if (!res.Completed)
            {
                throw new System.InvalidOperationException(res.ErrorMessage);
            }
           
        }


        private BulkEditRequest CreateEditRequest(SavingRequest request)
        {
            // Check rules are not validated during this load, and no item below deletes a point.
            var editRequest = new BulkEditRequest
                  {
                      DT = request.Dt,
                      IdLayer = request.IdLayer,
                      IdSourceModel = (int)m_valueSource,
                      ModelType = (int)m_modelType,
                      SyncZone = (int)request.SyncZone,
                      ValidateCheckRules = false,
                  };

            // An object with no values contributes no items. A request with no values still
            // triggers a bulk load with an empty item list.
            var items = new List<BulkLoadRequestItem>();
            foreach (var obj in request.Objects)
            {
                foreach (var value in obj.Values)
                {
                    items.Add(new BulkLoadRequestItem
                                      {
                                          DeletePoint = false,
                                          IdInner = obj.IdInner,
                                          IdParam = value.IdParam,
                                          TimeInterval = value.Interval,
                                          Value = value.Value
                                      });
                }
            }
            editRequest.BulkLoadRequestItems = items;
            return editRequest;
        }
    }
}
