/*
 * Builds up to five semicolon-separated CSV files for one day from the generating objects returned
 * by the aggregate API: a unit schedule, unit limits, block limits, boiler limits and integral
 * daily limits. CreateCSV fetches a flat list of the day's objects and routes each one by its type
 * name to one or more extractor methods. It appends each extractor's result list to one field list
 * per file. Only after every object has been processed does it call one writer for each selected
 * file; the writer deletes any existing file of that name and writes one line per extracted item.
 * The extractors share the configuration that renumbers object names, and the per-point rule that
 * a point becomes a row only if at least one of the checked parameters holds a real point there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Modes.BusinessLogic;
using System.IO;

namespace Modes.DataAccess
{
    /// <summary>
    /// Holds the settings for one export run. The five object lists are fields that CreateCSV fills
    /// first and the writers read afterwards, so every extractor must run before any writer.
    /// </summary>
    public class CSVCreater
    {
        /// <summary>
        /// The source of the day's objects; only CreateCSV uses it.
        /// </summary>
        private IAggregateApi _api;
        /// <summary>
        /// Flags for which of the five files to build. CreateCSV checks each flag while routing
        /// objects and again before writing.
        /// </summary>
        private SelectedCSV selected;
        /// <summary>
        /// Supplies the output folder, the area id, the two switches for renumbering names and for
        /// status-based limit overrides, and the constants subtracted from names.
        /// </summary>
        private CSVConfiguration config;
        /// <summary>
        /// Stored after conversion by LocalHqToSystemEx. The writers convert it back with
        /// SystemToLocalHqEx, so the file names show the local date.
        /// </summary>
        private DateTime date;

        /// <summary>
        /// Each element is the List&lt;GraphicGenItem&gt; that getGGItem built for one object.
        /// Elements are stored as object and cast back by CreateCSV_GGI.
        /// </summary>
        List<object> objectsGGI_File = new List<object>();
        /// <summary>
        /// Each element is a list from getOOItem, cast back to List&lt;OgranOgrItem&gt; by
        /// CreateCSV_OOI.
        /// </summary>
        List<object> objectsOOI_File = new List<object>();
        /// <summary>
        /// Each element is a list from getOBItem, cast back to List&lt;OgranBlockItem&gt; by
        /// CreateCSV_OBI.
        /// </summary>
        List<object> objectsOBI_File = new List<object>();
        /// <summary>
        /// Each element is a list from getOCItem, cast back to List&lt;OgranCotloagregatItem&gt; by
        /// CreateCSV_OCI.
        /// </summary>
        List<object> objectsOCI_File = new List<object>();
        /// <summary>
        /// Each element is a list from getIOItem holding at most one IntegralOgranItem, read by
        /// CreateCSV_IOI.
        /// </summary>
        List<object> objectsIOI_File = new List<object>();
        

        /// <summary>
        /// The date is converted once here. Every later use of Date works from the converted value,
        /// both the API query and the file names.
        /// </summary>
        public CSVCreater(SelectedCSV selectedFilesParameter, CSVConfiguration configuration, DateTime dt, IAggregateApi api)
        {
            selected = selectedFilesParameter;
            config = configuration;
            date = TimeConverter.LocalHqToSystemEx(dt);
            _api = api;
        }

        /// <summary>
        /// Read-only views of the constructor arguments. Most methods below read settings through
        /// these, while some read the config field directly; both give the same object.
        /// </summary>
        public SelectedCSV selectedFiles
        {
            get
            {
                return selected;
            }
        }

        public CSVConfiguration CSVConfig
        {
            get
            {
                return config;
            }
        }

        public DateTime Date
        {
            get
            {
                return date;
            }
        }

        /// <summary>
        /// Builds schedule rows for one unit object. There is one row per point index whose
        /// "Pдг_заяв" parameter holds a real point. Points without one are skipped, so the row
        /// numbers of an object can have gaps, for example 1, 2, 5.
        /// </summary>
        List<GraphicGenItem> getGGItem(IGenObject obj)
        {
            List<GraphicGenItem> list = new List<GraphicGenItem>();
            try
            {
                // Walks point indexes 0 through MaxPointCount-1. The row number written is the
                // index plus one, so index 0 becomes row 1.
                for (int i = 0; i < obj.MaxPointCount; i++)
                {
                    PointInfo tmpPI;
                    tmpPI = obj.GetVarParam("Pдг_заяв").GetPointInfo(i);
                    if (!tmpPI.IsRealPoint)
                                           continue;
                    GraphicGenItem item = new GraphicGenItem();
                    int index;
                    // With renumbering on, the object name must parse as an integer, and the
                    // configured constant is subtracted from it. For example, name "1205" with
                    // constant 1000 gives "205". A non-numeric name throws out of the method and
                    // stops the whole export.
                    if (CSVConfig.isCheck_num1)
                    {
                        index = Convert.ToInt32(obj.Name);
                        item.NameRGE = Convert.ToString(index - CSVConfig.Const_IDODU_RGEEKO_minus);
                    }
                    else
                        item.NameRGE = obj.Name;

                    item.InternalNumber = i + 1;
                    // The constant parameter is optional. When it is absent, Pдг_const is not set
                    // here and the writer leaves its column empty. When present, its value is read
                    // as a boolean and stored as 1 or 0.
                    if (obj.GetConstParam("Pдг_const") != null)
                        item.Pдг_const = Convert.ToInt32(Convert.ToBoolean(obj.GetConstParam("Pдг_const").GetValue()));
                    // A null value at this point leaves the field unset, so the row's last column
                    // is empty.
                    if (obj.GetVarParam("Pдг_заяв").GetValue(i) != null)
                        item.Pдг_заяв = Convert.ToDouble(obj.GetVarParam("Pдг_заяв").GetValue(i));
                    list.Add(item);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return list;
        }

        /// <summary>
        /// Extracts limits for an object of type "rge_tes". A point is skipped only when none of
        /// the eight parameters has a real point at that index. The nested checks fall through to
        /// building the row as soon as one is real, so a point where only "Vвверх_заяв" is real
        /// still produces a row.
        /// </summary>
        List<OgranOgrItem> getRGE_T(IGenObject obj)
        {
            List<OgranOgrItem> list = new List<OgranOgrItem>();
            try { 
            for (int i = 0; i < obj.MaxPointCount; i++)
            {
               
                    PointInfo tmpPmax_go = obj.GetVarParam("Pмакс_общ").GetPointInfo(i);
                    if (!tmpPmax_go.IsRealPoint)
                    {
                        PointInfo tmpPmin_go = obj.GetVarParam("Pмин_общ").GetPointInfo(i);
                        if (!tmpPmin_go.IsRealPoint)
                        {
                            PointInfo tmpPmax_te = obj.GetVarParam("Pмакс_тепл").GetPointInfo(i);
                            if (!tmpPmax_te.IsRealPoint)
                            {
                                PointInfo tmpPmin_te = obj.GetVarParam("Pмин_тепл").GetPointInfo(i);
                                if (!tmpPmin_te.IsRealPoint)
                                {
                                    PointInfo tmpPmax_so = obj.GetVarParam("Pмакс_СО").GetPointInfo(i);
                                    if (!tmpPmax_so.IsRealPoint)
                                    {
                                        PointInfo tmpPmin_so = obj.GetVarParam("Pмин_СО").GetPointInfo(i);
                                        if (!tmpPmin_so.IsRealPoint)
                                        {
                                            PointInfo tmpVdown = obj.GetVarParam("Vвниз_заяв").GetPointInfo(i);
                                            if (!tmpVdown.IsRealPoint)
                                            {
                                                PointInfo tmpVup = obj.GetVarParam("Vвверх_заяв").GetPointInfo(i);
                                                if (!tmpVup.IsRealPoint) continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Builds the row for a kept point, using the same naming rule and row
                    // numbering as getGGItem.
                    OgranOgrItem item = new OgranOgrItem();
                    int index;
                    if (CSVConfig.isCheck_num1)
                    {
                        index = Convert.ToInt32(obj.Name);
                        item.NameRGE = Convert.ToString(index - CSVConfig.Const_IDODU_RGEEKO_minus);
                    }
                    else
                        item.NameRGE = obj.Name;
                    item.InternalNumber = i + 1;
                    // Each of the eight values is copied only when its parameter exists and has a
                    // value at this index. Otherwise the field is not set here, and the writer
                    // emits an empty column in its place.
                    if ((obj.GetVarParam("Pмакс_общ") != null) && (obj.GetVarParam("Pмакс_общ").GetValue(i) != null))
                         item.Pмакс_общ = Convert.ToDouble(obj.GetVarParam("Pмакс_общ").GetValue(i));
                    if ((obj.GetVarParam("Pмин_общ") != null) && (obj.GetVarParam("Pмин_общ").GetValue(i) != null))
                        item.Pмин_общ = Convert.ToDouble(obj.GetVarParam("Pмин_общ").GetValue(i));
                    if ((obj.GetVarParam("Pмакс_тепл") != null) && (obj.GetVarParam("Pмакс_тепл").GetValue(i) != null))
                        item.Pмакс_тепл = Convert.ToDouble(obj.GetVarParam("Pмакс_тепл").GetValue(i));
                    if ((obj.GetVarParam("Pмин_тепл") != null) && (obj.GetVarParam("Pмин_тепл").GetValue(i) != null))
                        item.Pмин_тепл = Convert.ToDouble(obj.GetVarParam("Pмин_тепл").GetValue(i));
                    if ((obj.GetVarParam("Pмакс_СО") != null) && (obj.GetVarParam("Pмакс_СО").GetValue(i) != null))
                        item.Pмакс_СО = Convert.ToDouble(obj.GetVarParam("Pмакс_СО").GetValue(i));
                    if ((obj.GetVarParam("Pмин_СО") != null) && (obj.GetVarParam("Pмин_СО").GetValue(i) != null))
                        item.Pмин_СО = Convert.ToDouble(obj.GetVarParam("Pмин_СО").GetValue(i));
                    if ((obj.GetVarParam("Vвниз_заяв") != null) && (obj.GetVarParam("Vвниз_заяв").GetValue(i) != null))
                        item.Vвниз_заяв = Convert.ToDouble(obj.GetVarParam("Vвниз_заяв").GetValue(i));
                    if ((obj.GetVarParam("Vвверх_заяв") != null) && (obj.GetVarParam("Vвверх_заяв").GetValue(i) != null))
                        item.Vвверх_заяв = Convert.ToDouble(obj.GetVarParam("Vвверх_заяв").GetValue(i));
                    list.Add(item);
            }
            }
            catch
            {
                throw;
            }
            return list;
        }
        /// <summary>
        /// Same pattern as getRGE_T, but for objects of type "rge_ges". It checks and fills only
        /// six parameters. The two heat parameters are not set here, so those columns rely on the
        /// item's defaults in the unit limits file.
        /// </summary>
        List<OgranOgrItem> getRGE_G(IGenObject obj)
        {
            List<OgranOgrItem> list = new List<OgranOgrItem>();
            try
            {
                for (int i = 0; i < obj.MaxPointCount; i++)
                {

                    PointInfo tmpPmax_go = obj.GetVarParam("Pмакс_общ").GetPointInfo(i);
                    if (!tmpPmax_go.IsRealPoint)
                    {
                        PointInfo tmpPmin_go = obj.GetVarParam("Pмин_общ").GetPointInfo(i);
                        if (!tmpPmin_go.IsRealPoint)
                        {
                            PointInfo tmpPmax_so = obj.GetVarParam("Pмакс_СО").GetPointInfo(i);
                            if (!tmpPmax_so.IsRealPoint)
                            {
                                PointInfo tmpPmin_so = obj.GetVarParam("Pмин_СО").GetPointInfo(i);
                                if (!tmpPmin_so.IsRealPoint)
                                {
                                    PointInfo tmpVdown = obj.GetVarParam("Vвниз_заяв").GetPointInfo(i);
                                    if (!tmpVdown.IsRealPoint)
                                    {
                                        PointInfo tmpVup = obj.GetVarParam("Vвверх_заяв").GetPointInfo(i);
                                        if (!tmpVup.IsRealPoint) continue;
                                    }
                                }
                            }
                        }
                    }
                    OgranOgrItem item = new OgranOgrItem();
                    int index;
                    if (CSVConfig.isCheck_num1)
                    {
                        index = Convert.ToInt32(obj.Name);
                        item.NameRGE = Convert.ToString(index - CSVConfig.Const_IDODU_RGEEKO_minus);
                    }
                    else
                        item.NameRGE = obj.Name;
                    item.InternalNumber = i + 1;
                    if ((obj.GetVarParam("Pмакс_общ") != null) && (obj.GetVarParam("Pмакс_общ").GetValue(i) != null))
                        item.Pмакс_общ = Convert.ToDouble(obj.GetVarParam("Pмакс_общ").GetValue(i));
                    if ((obj.GetVarParam("Pмин_общ") != null) && (obj.GetVarParam("Pмин_общ").GetValue(i) != null))
                        item.Pмин_общ = Convert.ToDouble(obj.GetVarParam("Pмин_общ").GetValue(i));
                    if ((obj.GetVarParam("Pмакс_СО") != null) && (obj.GetVarParam("Pмакс_СО").GetValue(i) != null))
                        item.Pмакс_СО = Convert.ToDouble(obj.GetVarParam("Pмакс_СО").GetValue(i));
                    if ((obj.GetVarParam("Pмин_СО") != null) && (obj.GetVarParam("Pмин_СО").GetValue(i) != null))
                        item.Pмин_СО = Convert.ToDouble(obj.GetVarParam("Pмин_СО").GetValue(i));
                    if ((obj.GetVarParam("Vвниз_заяв") != null) && (obj.GetVarParam("Vвниз_заяв").GetValue(i) != null))
                        item.Vвниз_заяв = Convert.ToDouble(obj.GetVarParam("Vвниз_заяв").GetValue(i));
                    if ((obj.GetVarParam("Vвверх_заяв") != null) && (obj.GetVarParam("Vвверх_заяв").GetValue(i) != null))
                        item.Vвверх_заяв = Convert.ToDouble(obj.GetVarParam("Vвверх_заяв").GetValue(i));
                    list.Add(item);
                }
            }
            catch
            {
                throw;
            }
            return list;
        }

        /// <summary>
        /// Dispatches on the type name and returns null for any other type. CreateCSV calls it only
        /// for the two handled types.
        /// </summary>
        List<OgranOgrItem> getOOItem(IGenObject obj)//ограничения по агрегатам
        {
            if (obj.GenObjType.Name == "rge_ges")
                return getRGE_G(obj);
            if (obj.GenObjType.Name == "rge_tes")
                return getRGE_T(obj);
            return null;
        }

        /// <summary>
        /// Builds block limits for every block type except "gen_bs". A point is kept when any of
        /// Pмакс, Pмин, Vвниз_заяв, Vвверх_заяв or Состояние_ЕГО is real there. Values are first
        /// taken from the point's own parameters. Later steps may overwrite Pмин and Pмакс
        /// depending on the status text and config.isCheck_num2, and the last step that writes a
        /// field wins.
        /// </summary>
        List<OgranBlockItem> getEGO_notBS(IGenObject obj)
        {
            List<OgranBlockItem> list = new List<OgranBlockItem>();
            try
            {
                for (int i = 0; i < obj.MaxPointCount; i++)
                {
                    PointInfo tmpPmax = obj.GetVarParam("Pмакс").GetPointInfo(i);
                    if (!tmpPmax.IsRealPoint)
                    {
                        PointInfo tmpPmin = obj.GetVarParam("Pмин").GetPointInfo(i);
                        if (!tmpPmin.IsRealPoint)
                        {
                            PointInfo tmpVdown = obj.GetVarParam("Vвниз_заяв").GetPointInfo(i);
                            if (!tmpVdown.IsRealPoint)
                            {
                                PointInfo tmpVup = obj.GetVarParam("Vвверх_заяв").GetPointInfo(i);
                                if (!tmpVup.IsRealPoint)
                                {
                                    PointInfo tmpState = obj.GetVarParam("Состояние_ЕГО").GetPointInfo(i);
                                    if (!tmpState.IsRealPoint)
                                        continue;
                                }
                            }
                        }
                    }
                    OgranBlockItem item = new OgranBlockItem();
                    int index;
                    if (CSVConfig.isCheck_num1)
                    {
                        index = Convert.ToInt32(obj.Name);
                        // Block renumbering multiplies the constant by 100. For example, name
                        // "3107" with constant 31 gives 3107 - 3100 = "7".
                        item.NameEGO = Convert.ToString(index - CSVConfig.Const_IDODU_EGO_minus * 100);
                    }
                    else
                        item.NameEGO = obj.Name;
                    item.InternalNumber = i + 1;
                    if (obj.GetVarParam("Pмакс").GetValue(i) != null)
                        item.Pмакс = Convert.ToDouble(obj.GetVarParam("Pмакс").GetValue(i));
                    if (obj.GetVarParam("Pмин").GetValue(i) != null)
                        item.Pмин = Convert.ToDouble(obj.GetVarParam("Pмин").GetValue(i));
                    if (obj.GetVarParam("Vвниз_заяв").GetValue(i) != null)
                        item.Vвниз_заяв = Convert.ToDouble(obj.GetVarParam("Vвниз_заяв").GetValue(i));
                    if (obj.GetVarParam("Vвверх_заяв").GetValue(i) != null)
                        item.Vвверх_заяв = Convert.ToDouble(obj.GetVarParam("Vвверх_заяв").GetValue(i));
                    // state is 1 for the status texts ВКЛ, ЗРР and ИСП, and 0 for any other
                    // non-null status. A null status leaves it unset.
                    if (obj.GetVarParam("Состояние_ЕГО").GetValue(i) != null)
                    {
                        string val1 = obj.GetVarParam("Состояние_ЕГО").GetValue(i).ToString();
                        if (val1 != "ВКЛ" && val1 != "ЗРР" && val1 != "ИСП")
                            item.state = 0;
                        else
                            item.state = 1;
                    }
                    // stateBlok uses the same 1/0 rule, but only when the status at this point was
                    // entered manually, that is, when its PointSource is Manual. For any other
                    // source it stays unset and its column is empty.
                    if (obj.GetVarParam("Состояние_ЕГО").GetValue(i) != null)
                    {
                        if (obj.GetVarParam("Состояние_ЕГО").GetPointInfo(i).PointSource.Value == ValueSource.Manual)
                        {
                        string val2 = obj.GetVarParam("Состояние_ЕГО").GetValue(i).ToString();
                      
                            if (val2 != "ВКЛ" && val2 != "ЗРР" && val2 != "ИСП")
                                item.stateBlok = 0;
                            else
                                item.stateBlok = 1;
                        }
                    }

                    // Maps each known status text to a repair code from 0 to 10. An unrecognised
                    // text leaves Remont unset, so the last column of the row is empty.
                    if (obj.GetVarParam("Состояние_ЕГО").GetValue(i) != null)
                    {
                        string val3 = obj.GetVarParam("Состояние_ЕГО").GetValue(i).ToString();
                        switch (val3)
                        {
                            case "ВКЛ":
                                item.Remont = 0;
                                break;
                            case "ХР":
                                item.Remont = 1;
                                break;
                            case "ТР":
                                item.Remont = 2;
                                break;
                            case "СР":
                                item.Remont = 3;
                                break;
                            case "КР":
                                item.Remont = 4;
                                break;
                            case "АР":
                                item.Remont = 5;
                                break;
                            case "НР":
                                item.Remont = 6;
                                break;
                            case "ВПр":
                                item.Remont = 7;
                                break;
                            case "ЗРР":
                                item.Remont = 8;
                                break;
                            case "КН":
                                item.Remont = 9;
                                break;
                            case "ИСП":
                                item.Remont = 10;
                                break;
                            default:
                                break;
                        }
                        // With the second switch on, a gen_block or gen_t point that reads ВКЛ
                        // right after a ХР point takes Pмин and Pмакс from the nominal constants,
                        // where those exist. Index 0 never qualifies, because it has no previous
                        // point.
                        if (this.config.isCheck_num2)
                        {
                            if (obj.GenObjType.Name == "gen_block" || obj.GenObjType.Name == "gen_t")
                            {
                                if (i != 0 && obj.GetVarParam("Состояние_ЕГО").GetValue(i-1) != null && (val3 == "ВКЛ") && (obj.GetVarParam("Состояние_ЕГО").GetValue(i - 1).ToString() == "ХР"))
                                {
                                  
                                    if (obj.GetConstParam("Pмин_ном") != null && obj.GetConstParam("Pмин_ном").GetValue() != null)
                                        item.Pмин = Convert.ToDouble(obj.GetConstParam("Pмин_ном").GetValue());
                                    if (obj.GetConstParam("Pмакс_ном") != null && obj.GetConstParam("Pмакс_ном").GetValue() != null)
                                        item.Pмакс = Convert.ToDouble(obj.GetConstParam("Pмакс_ном").GetValue());
                                }
                            }
                        }
                    }
                    // For a gen_block in ХР, counts the child objects of type "boiler" and how
                    // many of them are also ХР at the same index. These two counts choose which
                    // override applies below. For example, two boilers with both in ХР give count
                    // 2 and count_chr 2.
                    if (obj.GenObjType.Name == "gen_block" && obj.GetVarParam("Состояние_ЕГО").GetValue(i) != null)
                    {
                        string val = obj.GetVarParam("Состояние_ЕГО").GetValue(i).ToString();
                        if (val == "ХР")
                        {
                            int count = 0;
                            int count_chr = 0;
                            foreach (IGenObject boiler in obj.Children)
                            {
                                if (boiler.GenObjType.Name == "boiler")
                                {
                                    count++;
                                    if (boiler.GetVarParam("Состояние_ЕКО").GetValue(i) != null)
                                    {
                                        string boilerState = boiler.GetVarParam("Состояние_ЕКО").GetValue(i).ToString();
                                        if (boilerState == "ХР")
                                            count_chr++;
                                    }
                                }
                            }
                            // With exactly one boiler, Pмин becomes the nominal minimum and Pмакс
                            // becomes the "Pхр" value at this point. Each is set to null, rather
                            // than left as it was, when its source parameter or value is missing.
                            if (this.config.isCheck_num2 && count == 1 && obj.GetVarParam("Состояние_ЕГО").GetValue(i) != null)
                            {
                                string val1 = obj.GetVarParam("Состояние_ЕГО").GetValue(i).ToString();
                                if (val1 == "ХР")
                                {
                                    item.Pмин = (obj.GetConstParam("Pмин_ном") != null) ? (obj.GetConstParam("Pмин_ном").GetValue() != null) ? Convert.ToDouble(obj.GetConstParam("Pмин_ном").GetValue()) : (double?)null : null;
                                    item.Pмакс = (obj.GetVarParam("Pхр") != null) ? (obj.GetVarParam("Pхр").GetValue(i) != null) ? Convert.ToDouble(obj.GetVarParam("Pхр").GetValue(i)) : (double?)null : null;
                                }
                            }
                            // The two-boiler case applies only with the second switch on. With any
                            // other boiler count, such as zero or three, the earlier values stay.
                            if (this.config.isCheck_num2 && count == 2)
                            {
                                if (count_chr == 2)
                                    item.Pмакс = (obj.GetVarParam("Pхр") != null) ? (obj.GetVarParam("Pхр").GetValue(i) != null) ? Convert.ToDouble(obj.GetVarParam("Pхр").GetValue(i)) : (double?)null : null;
                                else
                                    item.Pмин = (obj.GetConstParam("Pмакс_ном") != null) ? (obj.GetConstParam("Pмакс_ном").GetValue() != null) ? Convert.ToDouble(obj.GetConstParam("Pмакс_ном").GetValue()) : (double?)null : null;
                            }
                        }
                    }
                    // A gen_t in ХР with the second switch on gets the same two overrides as the
                    // one-boiler block case, without counting boilers.
                    if (this.config.isCheck_num2 && obj.GenObjType.Name == "gen_t" && obj.GetVarParam("Состояние_ЕГО").GetValue(i) != null)
                    {

                        string val1 = obj.GetVarParam("Состояние_ЕГО").GetValue(i).ToString();
                        if (val1 == "ХР")
                        {
                            item.Pмин = (obj.GetConstParam("Pмин_ном") != null) ? (obj.GetConstParam("Pмин_ном").GetValue() != null) ? Convert.ToDouble(obj.GetConstParam("Pмин_ном").GetValue()) : (double?)null : null;
                            item.Pмакс = (obj.GetVarParam("Pхр") != null) ? (obj.GetVarParam("Pхр").GetValue(i) != null) ? Convert.ToDouble(obj.GetVarParam("Pхр").GetValue(i)) : (double?)null : null;
                        }
                    }
                    // Each kept point adds exactly one row, whatever overrides applied.
                    list.Add(item);
                }
                
            }
            catch
            {
                throw;
            }
            return list;
        }

        /// <summary>
        /// Builds limits for "gen_bs" blocks. Only Pмакс and Pмин are read, and a point needs one
        /// of them to be real. The state, speed, stateBlok and Remont fields are not set here.
        /// </summary>
        List<OgranBlockItem> getEGO_BS(IGenObject obj)
        {
            List<OgranBlockItem> list = new List<OgranBlockItem>();
            try
            {
                for (int i = 0; i < obj.MaxPointCount; i++)
                {
                    PointInfo tmpPmax = obj.GetVarParam("Pмакс").GetPointInfo(i);
                    if (!tmpPmax.IsRealPoint)
                    {
                        PointInfo tmpPmin = obj.GetVarParam("Pмин").GetPointInfo(i);
                        if (!tmpPmin.IsRealPoint) continue;
                    }
                    OgranBlockItem item = new OgranBlockItem();
                    int index;
                    if (CSVConfig.isCheck_num1)
                    {
                        index = Convert.ToInt32(obj.Name);
                        item.NameEGO = Convert.ToString(index - CSVConfig.Const_IDODU_EGO_minus * 100);
                    }
                    else
                        item.NameEGO = obj.Name;
                    item.InternalNumber = i + 1;
                    if (obj.GetVarParam("Pмакс").GetValue(i) != null)
                        item.Pмакс = Convert.ToDouble(obj.GetVarParam("Pмакс").GetValue(i));
                    if (obj.GetVarParam("Pмин").GetValue(i) != null)
                        item.Pмин = Convert.ToDouble(obj.GetVarParam("Pмин").GetValue(i));
                    list.Add(item);
                }
            }
            catch
            {
                throw;
            }
            return list;
        }

        /// <summary>
        /// Routes "gen_bs" to getEGO_BS. Every other type, including gen_block, gen_t and gen_g,
        /// goes to getEGO_notBS.
        /// </summary>
        List<OgranBlockItem> getOBItem(IGenObject obj)//Ограничения по блокам//Все, кроме блочных станций
        {
            if (obj.GenObjType.Name != "gen_bs")
                return getEGO_notBS(obj);
            //для блочных станций
            if (obj.GenObjType.Name == "gen_bs")
                return getEGO_BS(obj);
            return null;
        }

        /// <summary>
        /// Builds boiler limits: one row per point where Pмакс or Pмин is real. The name is offset
        /// by the same constant as the unit rows.
        /// </summary>
        List<OgranCotloagregatItem> getOCItem(IGenObject obj)//Ограничения котлоагрегата
        {
            List<OgranCotloagregatItem> list = new List<OgranCotloagregatItem>();
            try
            {
                for (int i = 0; i < obj.MaxPointCount; i++)
                {
                    PointInfo tmpPmax = obj.GetVarParam("Pмакс").GetPointInfo(i);
                    if (!tmpPmax.IsRealPoint)
                    {
                        PointInfo tmpPmin = obj.GetVarParam("Pмин").GetPointInfo(i);
                        if (!tmpPmin.IsRealPoint)
                            continue;
                    }
                    OgranCotloagregatItem item = new OgranCotloagregatItem();
                    int index;
                    if (CSVConfig.isCheck_num1)
                    {
                        index = Convert.ToInt32(obj.Name);
                        item.NameEKO = Convert.ToString(index - CSVConfig.Const_IDODU_RGEEKO_minus);
                    }
                    else
                        item.NameEKO = obj.Name;
                    item.InternalNumber = i + 1;
                    if ((obj.GetVarParam("Pмакс") != null) && (obj.GetVarParam("Pмакс").GetValue(i) != null))
                            item.Pмакс = Convert.ToDouble(obj.GetVarParam("Pмакс").GetValue(i));
                    if ((obj.GetVarParam("Pмин") != null) && (obj.GetVarParam("Pмин").GetValue(i) != null))
                            item.Pмин = Convert.ToDouble(obj.GetVarParam("Pмин").GetValue(i));
                    list.Add(item);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return list;
        }

       
        /// <summary>
        /// Builds the integral limit for a station: at most one row, built from point 0 only. The
        /// row is added when the daily minimum or maximum is real at point 0. It always carries the
        /// fixed range 1 to 24, type 1 and state 1.
        /// </summary>
        List<IntegralOgranItem> get_IOI_ST(IGenObject obj)
        {
            List<IntegralOgranItem> list = new List<IntegralOgranItem>();
            IntegralOgranItem item = new IntegralOgranItem();
            PointInfo tmpPmin = obj.GetVarParam("Pогр_сут_мин").GetPointInfo(0);
            // tmpPmin holds the daily minimum and tmpPmax the daily maximum; one real point in
            // either is enough.
            PointInfo tmpPmax = obj.GetVarParam("Pогр_сут_макс").GetPointInfo(0);
            if(tmpPmin.IsRealPoint || tmpPmax.IsRealPoint)
            {
            // A station is named by its "num_mod" constant rather than by its object name. When
            // the constant or its value is missing, Name is not set.
            if (obj.GetConstParam("num_mod") != null && obj.GetConstParam("num_mod").GetValue() != null)
            {
                // With renumbering on, the station constant is subtracted from the num_mod value.
                // For example, 2050 with constant 2000 gives "50".
                if (CSVConfig.isCheck_num1)
                {
                    int index = Convert.ToInt32(obj.GetConstParam("num_mod").GetValue());
                    item.Name = Convert.ToString(index - CSVConfig.Const_IDODU_ES_minus);
                }
                else
                    item.Name = obj.GetConstParam("num_mod").GetValue().ToString();
            }
            item.InternalNumberStart = 1;
            item.InternalNumberFinish = 24;
            item.OgrType = 1;
            if (obj.GetVarParam("Pогр_сут_мин").GetValue(0) != null)
                item.Pогр_сут_мин = Convert.ToDouble(obj.GetVarParam("Pогр_сут_мин").GetValue(0));
            if (obj.GetVarParam("Pогр_сут_макс").GetValue(0) != null)
                item.Pогр_сут_макс = Convert.ToDouble(obj.GetVarParam("Pогр_сут_макс").GetValue(0));
            item.state = 1;
            list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Non-station objects get type 0 and are named by object name. An object without the daily
        /// parameters yields an empty list, so the object simply has no row.
        /// </summary>
        List<IntegralOgranItem> get_IOI_notST(IGenObject obj)
        {
            List<IntegralOgranItem> list = new List<IntegralOgranItem>();try {
            IntegralOgranItem item = new IntegralOgranItem();
            PointInfo tmpPmin = obj.GetVarParam("Pогр_сут_мин").GetPointInfo(0);
            PointInfo tmpPmax = obj.GetVarParam("Pогр_сут_макс").GetPointInfo(0);
            if (tmpPmin.IsRealPoint || tmpPmax.IsRealPoint)
            {
                // Names non-station rows with the same offset rule and constant as the unit rows.
                if (CSVConfig.isCheck_num1)
                {
                    int index = Convert.ToInt32(obj.Name);
                    item.Name = Convert.ToString(index - CSVConfig.Const_IDODU_RGEEKO_minus);
                }
                else
                    item.Name = obj.Name;
                item.InternalNumberStart = 1;
                item.InternalNumberFinish = 24;
                item.OgrType = 0;
                if (obj.GetVarParam("Pогр_сут_мин").GetValue(0) != null)
                    item.Pогр_сут_мин = Convert.ToDouble(obj.GetVarParam("Pогр_сут_мин").GetValue(0));
                if (obj.GetVarParam("Pогр_сут_макс").GetValue(0) != null)
                    item.Pогр_сут_макс = Convert.ToDouble(obj.GetVarParam("Pогр_сут_макс").GetValue(0));
                item.state = 1;
                list.Add(item);
            }
            }
            catch (NullReferenceException)
            {
            }
            return list;
        }

        /// <summary>
        /// Sends stations to get_IOI_ST and every other type to get_IOI_notST. CreateCSV calls this
        /// for station, rge_ges and rge_tes objects.
        /// </summary>
        List<IntegralOgranItem> getIOItem(IGenObject obj)//Интегральные ограничения
        {
            if (obj.GenObjType.Name == "station")
                return get_IOI_ST(obj);
            if (obj.GenObjType.Name != "station")
                return get_IOI_notST(obj);
            return null;
        }

        /// <summary>
        /// Writes the unit schedule file into the configured folder. The file name is a fixed title
        /// plus the local short date, formatted by the current culture. Any existing file is
        /// deleted and a new one is written in UTF-8. Each row is name;number;constant
        /// flag;declared value, for example "205;3;1;50.5".
        /// </summary>
        void CreateCSV_GGI(List<object> list, String folderPath, DateTime date)
        {
            {
                FileInfo tmpFileInfo = new FileInfo(folderPath + "\\График агрегатов " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString() + ".csv");
                if (tmpFileInfo.Exists)
                    tmpFileInfo.Delete();
                StreamWriter sw = new StreamWriter(folderPath + "\\График агрегатов " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString()+ ".csv", false, Encoding.UTF8);
                foreach (object go in list)
                {
                    List<GraphicGenItem> goList = (List<GraphicGenItem>)go;
                    foreach (GraphicGenItem goItem in goList)
                    {
                        string records = "";
                        // An unset value still keeps its separator, so every row has the same
                        // number of columns. Numbers use default ToString, so the decimal
                        // separator follows the current culture.
                        records = records + goItem.NameRGE + ";";
                        records = records + goItem.InternalNumber.ToString() + ";";
                        if (goItem.Pдг_const == null)
                            records = records + ";";
                        else
                            records = records + goItem.Pдг_const.ToString() + ";";
                        if (goItem.Pдг_заяв != null)
                            records = records + goItem.Pдг_заяв.ToString();
                        sw.WriteLine(records);
                    }
                }
                sw.Close();
            }
        }

        /// <summary>
        /// Writes the unit limits file with ten columns: name, number, then total max and min, heat
        /// max and min, СО max and min, and down and up speed. The last column has no trailing
        /// separator. A row with only an up speed of 5 reads "205;1;;;;;;;;5".
        /// </summary>
        void CreateCSV_OOI(List<object> list, String folderPath, DateTime date)
        {
            FileInfo tmpFileInfo = new FileInfo(folderPath + "\\Ограничения агрегатов " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString() + ".csv");
            if (tmpFileInfo.Exists)
                tmpFileInfo.Delete();
            StreamWriter sw = new StreamWriter(folderPath + "\\Ограничения агрегатов " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString() + ".csv", false, Encoding.UTF8);
            foreach (object go in list)
            {try { 
                List<OgranOgrItem> goList = (List<OgranOgrItem>)go;
                foreach (OgranOgrItem goItem in goList)
                {
                    string records = "";
                    records = records + goItem.NameRGE + ";";
                    records = records + goItem.InternalNumber.ToString() + ";";
                    if (goItem.Pмакс_общ == null)
                        records = records + ";";
                    else
                        records = records + goItem.Pмакс_общ.ToString() + ";";
                    if (goItem.Pмин_общ == null)
                        records = records + ";";
                    else
                        records = records + goItem.Pмин_общ.ToString() + ";";
                    if (goItem.Pмакс_тепл == null)
                        records = records + ";";
                    else
                        records = records + goItem.Pмакс_тепл.ToString() + ";";
                    if (goItem.Pмин_тепл == null)
                        records = records + ";";
                    else
                        records = records + goItem.Pмин_тепл.ToString() + ";";
                    if (goItem.Pмакс_СО == null)
                        records = records + ";";
                    else
                        records = records + goItem.Pмакс_СО.ToString() + ";";
                    if (goItem.Pмин_СО == null)
                        records = records + ";";
                    else
                        records = records + goItem.Pмин_СО.ToString() + ";";
                    if (goItem.Vвниз_заяв == null)
                        records = records + ";";
                    else
                        records = records + goItem.Vвниз_заяв.ToString() + ";";
                    if (goItem.Vвверх_заяв != null)
                        records = records + goItem.Vвверх_заяв.ToString();
                    sw.WriteLine(records);
                }
                }
                catch
                {
                    throw;
                }
            }
            sw.Close();
        }

        /// <summary>
        /// Writes the block limits file with nine columns: name, number, Pмакс, Pмин, state, down
        /// speed, up speed, stateBlok, Remont. This column order differs from the order in which
        /// the extractor fills the fields.
        /// </summary>
        void CreateCSV_OBI(List<object> list, String folderPath, DateTime date)
        {
            FileInfo tmpFileInfo = new FileInfo(folderPath + "\\Ограничения блоков " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString() + ".csv");
            if (tmpFileInfo.Exists)
                tmpFileInfo.Delete();
            StreamWriter sw = new StreamWriter(folderPath + "\\Ограничения блоков " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString() + ".csv", false, Encoding.UTF8);
            foreach (object go in list)
            {
                List<OgranBlockItem> goList = (List<OgranBlockItem>)go;
                foreach (OgranBlockItem goItem in goList)
                {
                    string records = "";
                    records = records + goItem.NameEGO + ";";
                    records = records + goItem.InternalNumber.ToString() + ";";
                    if (goItem.Pмакс == null)
                        records = records + ";";
                    else
                        records = records + goItem.Pмакс.ToString() + ";";
                    if (goItem.Pмин == null)
                        records = records + ";";
                    else
                        records = records + goItem.Pмин.ToString() + ";";
                    if (goItem.state == null)
                        records = records + ";";
                    else
                        records = records + goItem.state.ToString() + ";";
                    if (goItem.Vвниз_заяв == null)
                        records = records + ";";
                    else
                        records = records + goItem.Vвниз_заяв.ToString() + ";";
                    if (goItem.Vвверх_заяв == null)
                        records = records + ";";
                    else
                        records = records + goItem.Vвверх_заяв.ToString() + ";";
                    if (goItem.stateBlok == null)
                        records = records + ";";
                    else
                        records = records + goItem.stateBlok.ToString() + ";";
                    if (goItem.Remont != null)
                        records = records + goItem.Remont.ToString();
                    sw.WriteLine(records);
                }
            }
            sw.Close();
        }

        /// <summary>
        /// Writes the boiler file with four columns: name, number, Pмакс, Pмин. A point with only
        /// Pмакс of 120 gives "7;1;120;".
        /// </summary>
        void CreateCSV_OCI(List<object> list, String folderPath, DateTime date)
        {
            FileInfo tmpFileInfo = new FileInfo(folderPath + "\\Ограничения котлоагрегатов " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString() + ".csv");
            if (tmpFileInfo.Exists)
                tmpFileInfo.Delete();
            StreamWriter sw = new StreamWriter(folderPath + "\\Ограничения котлоагрегатов " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString() + ".csv", false, Encoding.UTF8);
            foreach (object go in list)
            {
                List<OgranCotloagregatItem> goList = (List<OgranCotloagregatItem>)go;
                foreach (OgranCotloagregatItem goItem in goList)
                {
                    string records = "";
                    records = records + goItem.NameEKO + ";";
                    records = records + goItem.InternalNumber.ToString() + ";";
                    if (goItem.Pмакс == null)
                        records = records + ";";
                    else
                        records = records + goItem.Pмакс.ToString() + ";";
                    if (goItem.Pмин != null)
                        records = records + goItem.Pмин.ToString();
                    sw.WriteLine(records);
                }
            }
            sw.Close();
        }

        /// <summary>
        /// Writes the integral file with seven columns: name, start, finish, type, daily min, daily
        /// max, state. A station row with limits 100 and 300 reads "50;1;24;1;100;300;1".
        /// </summary>
        void CreateCSV_IOI(List<object> list, String folderPath, DateTime date)
        {
            
            {
                FileInfo tmpFileInfo = new FileInfo(folderPath + "\\Интегральные ограничения " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString() + ".csv");
                if (tmpFileInfo.Exists)
                    tmpFileInfo.Delete();

                StreamWriter sw = new StreamWriter(folderPath + "\\Интегральные ограничения " + TimeConverter.SystemToLocalHqEx(date).ToShortDateString() + ".csv", false, Encoding.UTF8);
                foreach (object go in list)
                {
                    List<IntegralOgranItem> goList = (List<IntegralOgranItem>)go;
                    foreach (IntegralOgranItem goItem in goList)
                    {
                        string records = "";
                        records = records + goItem.Name + ";";
                        if (goItem.InternalNumberStart == null)
                            records = records + ";";
                        else
                            records = records + goItem.InternalNumberStart.ToString() + ";";
                        if (goItem.InternalNumberFinish == null)
                            records = records + ";";
                        else
                            records = records + goItem.InternalNumberFinish.ToString() + ";";
                        if (goItem.OgrType == null)
                            records = records + ";";
                        else
                            records = records + goItem.OgrType.ToString() + ";";
                        if (goItem.Pогр_сут_мин == null)
                            records = records + ";";
                        else
                            records = records + goItem.Pогр_сут_мин.ToString() + ";";
                        if (goItem.Pогр_сут_макс == null)
                            records = records + ";";
                        else
                            records = records + goItem.Pогр_сут_макс.ToString() + ";";
                        if (goItem.state != null)
                            records = records + goItem.state.ToString();
                        sw.WriteLine(records);
                    }
                }
                sw.Close();
            }
        }
        
        /// <summary>
        /// Runs the whole export. It fetches the objects for the stored date and the configured
        /// area and routes each one by type name. Only then does it write the selected files in a
        /// fixed order: schedule, unit limits, block limits, boilers, integral. An exception while
        /// collecting means no file is written in this run; an exception while writing leaves the
        /// files written before it in place.
        /// </summary>
        public void CreateCSV()
        {
            SelectedCSV sFiles = selectedFiles;
            DateTime dt = Date;
            String folderPath = CSVConfig.FolderPath;
            
            try
            {
            // The query uses the converted Date, not the value originally passed to the
            // constructor.
            IModesTimeSlice timeSlice = _api.GetGenObjectsForDay(dt, CSVConfig.IdArea, true, 0);
            IList<IGenObject> objList = timeSlice.GetGenObjectFlatList();
            foreach (IGenObject obj in objList)
            {
                // Stations add only integral rows. rge_ges and rge_tes add to the schedule, unit
                // limits and integral files. rge_bs adds only to the schedule, the four block
                // types add only to block limits, and boilers add only to boiler limits. Any other
                // type name is ignored.
                switch (obj.GenObjType.Name)
                {
                    case "station":
                        {
                            if (sFiles.Интегральные_ограничения)
                                objectsIOI_File.Add(getIOItem(obj));
                            break;
                        }
                    case "rge_ges":
                        {
                            if (sFiles.График_агрегатов)
                                objectsGGI_File.Add(getGGItem(obj));
                            if (sFiles.Ограничения_агрегатов)
                                objectsOOI_File.Add(getOOItem(obj));
                            if (sFiles.Интегральные_ограничения)
                                objectsIOI_File.Add(getIOItem(obj));
                            break;
                        }
                    case "rge_tes":
                        {
                            if (sFiles.График_агрегатов)
                                objectsGGI_File.Add(getGGItem(obj));
                            if (sFiles.Ограничения_агрегатов)
                                objectsOOI_File.Add(getOOItem(obj));
                            if (sFiles.Интегральные_ограничения)
                                objectsIOI_File.Add(getIOItem(obj));
                            break;
                        }
                    case "rge_bs":
                        {
                            if (sFiles.График_агрегатов)
                                objectsGGI_File.Add(getGGItem(obj));
                            break;
                        }
                    case "gen_block":
                        {
                            if (sFiles.Ограничения_блоков)
                                objectsOBI_File.Add(getOBItem(obj));
                            break;
                        }
                    case "gen_t":
                        {
                            if (sFiles.Ограничения_блоков)
                                objectsOBI_File.Add(getOBItem(obj));
                            break;
                        }
                    case "gen_g":
                        {
                            if (sFiles.Ограничения_блоков)
                                objectsOBI_File.Add(getOBItem(obj));
                            break;
                        }
                    case "gen_bs":
                        {
                            if (sFiles.Ограничения_блоков)
                                objectsOBI_File.Add(getOBItem(obj));
                            break;
                        }
                    case "boiler":
                        {
                            if (sFiles.Ограничения_котлоагрегатов)
                                objectsOCI_File.Add(getOCItem(obj));
                            break;
                        }
                }
            }
            // Each writer runs only when its flag is set, so a file that was not selected is
            // neither deleted nor rewritten.
            if (sFiles.График_агрегатов)
                CreateCSV_GGI(objectsGGI_File, folderPath, dt);
            if (sFiles.Ограничения_агрегатов)
                CreateCSV_OOI(objectsOOI_File, folderPath, dt);
            if (sFiles.Ограничения_блоков)
                CreateCSV_OBI(objectsOBI_File, folderPath, dt);
            if (sFiles.Ограничения_котлоагрегатов)
                CreateCSV_OCI(objectsOCI_File, folderPath, dt);
            if (sFiles.Интегральные_ограничения)
                CreateCSV_IOI(objectsIOI_File, folderPath, dt);
        }
        catch
            {
                throw;
            }
        }
    }
}
