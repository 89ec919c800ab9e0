/*
 * Loads the department hierarchy of one item into three parallel lists (parent id, department id,
 * description) on first use. It answers parent, ancestor and name questions by walking those lists
 * upward. Every lookup calls Init when lstParents is null, so Clear only drops the loaded rows and
 * the next lookup reloads them. Fallback names that go through translation are cached per
 * department id in a separate dictionary, which Clear leaves intact.
 */
namespace GalvaRix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;

    using EZCommon;

    public class CDeptsRelations
    {
        /// <summary>
        /// Item id passed to ExtrasDepartments when the hierarchy is loaded.
        /// </summary>
        private short _iParentItemId;

        /// <summary>
        /// Parallel to lstSons and lstSonsNames: the same index refers to the same loaded row. Null
        /// means the hierarchy is not loaded yet.
        /// </summary>
        private ArrayList lstParents;

        private ArrayList lstSons;

        private ArrayList lstSonsNames;

        private BCDBInterface _DBInterface;

        private eLang_t _eLang = eLang_t.English;

        /// <summary>
        /// Per-department cache of translated fallback names from GetDeptName. Each id is filled
        /// once and kept across Clear.
        /// </summary>
        private Dictionary<short, string> lDoctionary = new Dictionary<short, string>();

        public CDeptsRelations(BCDBInterface a_DBInterface, short iParentItemId, eLang_t eLang)
        {
            _iParentItemId = iParentItemId;

            _eLang = eLang;

            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Reads the first table of the result, so the call needs at least one table. Values are
        /// stored as boxed Int32. That is why every lookup converts its short argument with
        /// Convert.ToInt32 before IndexOf: ArrayList.IndexOf compares with Equals, and a boxed
        /// Int16 never equals a boxed Int32.
        /// </summary>
        private void Init()
        {
            DataSet ds = _DBInterface.ExtrasDepartments(_iParentItemId);

            lstParents = new ArrayList();
            lstSons = new ArrayList();
            lstSonsNames = new ArrayList();
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                lstParents.Add(Convert.ToInt32(ds.Tables[0].Rows[i]["iParentDeptId"]));
                lstSons.Add(Convert.ToInt32(ds.Tables[0].Rows[i]["iDeptId"]));
                lstSonsNames.Add(ds.Tables[0].Rows[i]["sDesc"].ToString());
            }
        }

        /// <summary>
        /// Returns the parent of the first row whose department id matches, or -99 when the id is
        /// not loaded.
        /// </summary>
        public short GetParent(short iDeptId)
        {
            short result = -99;

            if (lstParents == null)
            {
                Init();
            }

            int i = -1;
            i = lstSons.IndexOf(Convert.ToInt32(iDeptId));
            if (i > -1)
            {
                result = Convert.ToInt16(lstParents[i]);
            }

            return result;
        }

        public void Clear()
        {
            lstParents = null;
            lstSons = null;
            lstSonsNames = null;
        }

        /// <summary>
        /// Climbs from iDeptId toward the root for at most 100 steps and stops at an id that is not
        /// loaded. When a parent equals iTopLevelDeptId, it returns the child just below it. With
        /// rows 10→7 and 7→0, GetFirstLevelSon(0, 10) steps 10→7, then 7→0, and returns 7. With top
        /// -1 it keeps the last ancestor between 0 and 7. For other tops it stays -99 unless the
        /// top is reached, and iDeptId equal to the top gives -99.
        /// </summary>
        public short GetFirstLevelSon(short iTopLevelDeptId, short iDeptId)
        {
            short iTmp = Convert.ToInt16(iDeptId);
            short result = -99;

            if (lstParents == null)
            {
                Init();
            }

            int i = -1;
            i = lstSons.IndexOf(Convert.ToInt32(iTmp));
            int j = 0;
            while (j < 100 && i > -1 && (iTmp != iTopLevelDeptId))
            {
                ++j;
                i = lstSons.IndexOf(Convert.ToInt32(iTmp));
                if (i > -1)
                {
                    if (iTmp > -1)
                    {
                        if (iTopLevelDeptId == 0)
                        {
                            result = iTmp;
                        }
                    }

                    iTmp = Convert.ToInt16(lstParents[i]);
                    if (iTmp > -1)
                    {
                        if (iTopLevelDeptId == 0)
                        {
                            result = iTmp;
                        }
                    }


                    if (iTmp == iTopLevelDeptId)
                    {
                        result = Convert.ToInt16(lstSons[i]);
                        return result;
                    }


                    if (iTopLevelDeptId == -1)
                    {
                        if (iTmp > -1 && iTmp <= 7)
                        {
                            result = iTmp;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Walks the parent chain from iSonDeptId and returns true once an ancestor equals
        /// iParentDeptId; equal ids return true without loading. The walk ends at an id that is not
        /// loaded, at a parent equal to the starting son, or after as many steps as there are rows.
        /// Example: rows 12→10 and 10→7 make IsSonOf(7, 12) check 10, then 7, and return true.
        /// </summary>
        public bool IsSonOf(short iParentDeptId, short iSonDeptId)
        {
            int i = -1;
            short iTmp = iSonDeptId;
            bool result = false;

            if (iParentDeptId == iSonDeptId)
            {
                result = true;
            }
            else
            {
                if (lstParents == null)
                {
                    Init();
                }

                i = lstSons.IndexOf(Convert.ToInt32(iTmp));
                for (int j = 0; i > -1 && !result && j < lstParents.Count; j++)
                {
                    short iTmpParent = Convert.ToInt16(lstParents[i]);
                    if (iTmpParent == iSonDeptId)
                    {
                        break;
                    }


                    if (iTmpParent == iParentDeptId)
                    {
                        result = true;
                    }
                    else
                    {
                        i = lstSons.IndexOf(Convert.ToInt32(iTmpParent));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A loaded description wins. Otherwise a fixed English name is chosen by id, with 6 and
        /// unknown ids giving an empty string. That name is translated once into _eLang and cached
        /// in lDoctionary; a failing translation keeps the English text.
        /// </summary>
        public string GetDeptName(short iDeptId)
        {
            string result = "";

            int i = -1;

            if (lstParents == null)
            {
                Init();
            }

            i = lstSons.IndexOf(Convert.ToInt32(iDeptId));
            if (i > -1)
            {
                result = lstSonsNames[i].ToString();
            }
            else
            {
                switch (iDeptId)
                {
                    case 0:
                    case 98:
                        result = "General";
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        result = "Meals";
                        break;
                    case 5:
                        result = "Spa";
                        break;
                    case 7:
                        result = "Restaurant";
                        break;
                    case 97:
                        result = "Rooms";
                        break;
                    case 96:
                        result = "Other Extras";
                        break;
                    case 6:
                    default:
                        break;
                }

                if (!lDoctionary.ContainsKey(iDeptId))
                {
                    try
                    {
                        result = _DBInterface.Translate(result, Convert.ToInt16(_eLang));
                    }
                    catch
                    {
                    }

                    lDoctionary.Add(iDeptId, result);
                }

                result = lDoctionary[iDeptId];
            }

            return result;
        }
    }

}
