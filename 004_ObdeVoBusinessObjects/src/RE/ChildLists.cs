using System;
using System.Data;
using Csla.Data;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.RE
{
    /// <summary>Check items (HOCHI) of a hand-over check list (HOCHK), rows 'D' of pbs_RE_HOCHKLIST_XXX by HEADER_NO.</summary>
    [Serializable]
    public class HOCHIs : ChildList<HOCHI>
    {
        public static HOCHIs NewHOCHIs(HOCHK pParent) => new HOCHIs();

        public static HOCHIs GetHOCHIs(SafeDataReader dr, HOCHK pParent)
        {
            var list = new HOCHIs();
            while (dr.Read()) list.Add(HOCHI.GetChildHOCHI(dr));
            return list;
        }

        public void Update(IDbConnection cn, HOCHK pParent)
        {
            // A child that is not new counts as stored.
            Update(c => !c.IsNew, c => c.DeleteSelf(cn), c => { Prepare(c, pParent); c.Insert(cn); }, c => { Prepare(c, pParent); c.Update(cn); });
        }

        private static void Prepare(HOCHI pItem, HOCHK pParent)
        {
            // The parent's keys are copied at every save, so a key the parent got after the child
            // was added still reaches it.
            pItem.DTB = pParent.DTB;
            pItem.HeaderNo = pParent.LineNo;
            pItem.CheckListNo = pParent.CheckListNo;
        }
    }

    /// <summary>Payment plan (CPP) of a contract (CTR), rows of pbs_CONTRACT_PAYMENT_PLAN by DTB and CONTRACT_ID.</summary>
    [Serializable]
    public class CPPs : ChildList<CPP>
    {
        public static CPPs NewChildCPPs(CTR pParent) => new CPPs();

        public static CPPs GetChildCPPs(SafeDataReader dr, CTR pParent)
        {
            var list = new CPPs();
            // CPP reads its own row: an empty line (no line number) means the rows are done
            for (var c = CPP.GetChildCPP(dr, false); c.LineNo != 0; c = CPP.GetChildCPP(dr, false)) list.Add(c);
            return list;
        }

        /// <summary>A line without a line number is not stored yet.</summary>
        public void Update(IDbConnection cn, CTR pParent)
        {
            // The same rule as the loading loop: a LineNo of 0 means no row yet, so that line is
            // inserted.
            Update(c => c.LineNo != 0, c => c.DeleteSelf(cn), c => { Prepare(c, pParent); c.Insert(cn); }, c => { Prepare(c, pParent); c.Update(cn); });
        }

        private static void Prepare(CPP pItem, CTR pParent)
        {
            pItem.DTB = pParent.DTB;
            pItem.ContractId = pParent.ContractId;
        }
    }

    /// <summary>Follow-up lines (FBKD) of a feedback (FBK), rows of pbs_RE_FBKD_XXX by FBK_ID.</summary>
    [Serializable]
    public class FBKDs : ChildList<FBKD>
    {
        public static FBKDs NewChildFBKDs() => new FBKDs();

        public static FBKDs GetFBKDs(SafeDataReader dr)
        {
            var list = new FBKDs();
            while (dr.Read())
            {
                // the empty child was made with its rules broken: check them again on the loaded values
                var line = FBKD.GetChildFBKD(dr);
                line.CheckRules();
                list.Add(line);
            }
            return list;
        }

        /// <summary>A line without a line number is not stored yet.</summary>
        public void Update(IDbConnection cn, FBK pParent)
        {
            // LineNo is converted to an integer first; a result of 0 means the line is inserted,
            // not updated.
            Update(c => c.LineNo.ToInteger() != 0, c => c.DeleteSelf(cn), c => { Prepare(c, pParent); c.Insert(cn); }, c => { Prepare(c, pParent); c.Update(cn); });
        }

        private static void Prepare(FBKD pItem, FBK pParent)
        {
            pItem.DTB = pParent.DTB;
            pItem.FbkId = pParent.LineNo;
        }
    }
}
