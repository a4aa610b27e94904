/*
 * Holds one read-only media link row for lists and lookups, with the same columns as the editable
 * MEDIA object but only private setters. Instances are built either from a data reader row through
 * FetchObject or from a dictionary through the serializer, and an empty placeholder can be made
 * with only a line number. The row is exposed through IInfo and IDocLink as in MEDIA, except that
 * Status returns the URL and Updated is formatted for display.
 */
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Helper;
using static JALRATO.Helper.Extension.jalratoExtensions;
using JALRATO.SmartData;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using static JALRATO.Database.SQLCommander;
using System.ComponentModel;
using static JALRATO.Helper.ResStrConst;
using JALRATO.API;
using JALRATO.Interfaces;
using JALRATO.Helper.Exceptions;
using JALRATO.BO.Serializer;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Media Link.<br />
    /// This is a serializable class.
    /// </summary>
    /// <remarks>Cached List Type .</remarks>
    [Serializable()]
    public class MEDIAInfo : ReadOnlyBase<MEDIAInfo>, IDocLink, IInfo 
    {
       

        #region Business Properties


        #region LineNo
        /// <summary>
        /// The key is kept as an int and shown as text, so a stored 42 reads as "42"; the private
        /// setter converts incoming text with ToInteger.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [System.ComponentModel.DataObjectField(true, true)]
        public string LineNo
        {
            get { return ReadProperty(LineNoProperty).ToString(); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        #endregion
        #region Parent_Id
        public static readonly PropertyInfo<string> ParentIdProperty = RegisterProperty<string>(c => c.ParentId);
        public string ParentId
        {
            get { return ReadProperty(ParentIdProperty); }
            private set { LoadProperty(ParentIdProperty, value); }
        }

        #endregion
        #region Media_Name
        public static readonly PropertyInfo<string> MediaNameProperty = RegisterProperty<string>(c => c.MediaName);
        public string MediaName
        {
            get { return ReadProperty(MediaNameProperty); }
            private set { LoadProperty(MediaNameProperty, value); }
        }

        #endregion
        #region Media_Type
        public static readonly PropertyInfo<string> MediaTypeProperty = RegisterProperty<string>(c => c.MediaType);
        public string MediaType
        {
            get { return ReadProperty(MediaTypeProperty); }
            private set { LoadProperty(MediaTypeProperty, value); }
        }

        #endregion
        #region Descriptn
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public string Descriptn
        {
            get { return ReadProperty(DescriptnProperty); }
            private set { LoadProperty(DescriptnProperty, value); }
        }

        #endregion
        #region Url

        public static readonly PropertyInfo<string> UrlProperty = RegisterProperty<string>(c => c.Url);
        public string Url
        {
            get { return ReadProperty(UrlProperty); }
            private set { LoadProperty(UrlProperty, value); }
        }

        #endregion
        #region Updated
        /// <summary>
        /// Read through DateViewFormat for display, rather than through the SmartDate's Text as in
        /// MEDIA.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).DateViewFormat(); }
            private set { LoadPropertyConvert(UpdatedProperty, value); }

        }
        #endregion
        #region UpdatedBy
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }

        }
        #endregion


        #region ToString


        /// <summary>
        ///  Returns the Line_No.
        /// </summary>
        /// <returns><see cref="LineNo"/>.</returns>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        #endregion

        /// <summary>
        /// Code is the line number and Lookup joins type and name with a dot, e.g. type "IMG" and
        /// name "logo" give "IMG.logo".
        /// </summary>
        string IInfo.Code => LineNo;

        string IInfo.Description => Descriptn;

        string IInfo.Lookup => $"{MediaType}.{MediaName}";

        /// <summary>
        /// Status carries the URL here, while the editable MEDIA returns an empty string.
        /// </summary>
        string IInfo.Status => Url;


        #endregion

        #region IDocLink 

        /// <summary>
        /// Uses the same reference format as MEDIA, document type then '#' then line number, so
        /// both objects link to the same document.
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return $"{((IDocLink)this).GetDocType()}#{LineNo}";
        }

        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }
        #endregion




        #region Factory Methods
        #region Create
        /// <summary>
        /// An empty create, so DataPortal.Create hands back an object with registered defaults for
        /// the factory methods to fill.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {

        }

        /// <summary>
        /// Placeholder with only the line number set and every other property at its default;
        /// called without an argument, the line number is empty.
        /// </summary>
        internal static MEDIAInfo EmptyMEDIAInfo(string  pLineNo="")
        {
            var emptyItem = DataPortal.Create<MEDIAInfo>();
            emptyItem.LineNo = pLineNo;
            return emptyItem;
        }


        #region Populate 
        /// <summary>
        /// Fetch Method from a <see cref="SafeDataReader"/>.
        /// </summary>
        internal static MEDIAInfo GetMEDIAInfo(SafeDataReader dr)
        {

            // The caller must already have positioned the reader on a row; only that current row
            // is read.
            var t = DataPortal.Create<MEDIAInfo>();
            t.FetchObject(dr);
            return t;
        }

        /// <summary>
        /// Fetch Method from a  <see cref="Dictionary{String, Object}"/>.
        /// </summary>
        internal static MEDIAInfo GetMEDIAInfo(Dictionary<string, object> pDic)
        {

            // Fills the properties from dictionary entries through the serializer, as the editable
            // object does for API responses.
            var t = DataPortal.Create<MEDIAInfo>();
            JsonSerialization.PopulateObjectData(t, pDic);
            return t;
        }

        /// <summary>
        /// Mirrors MEDIA.FetchObject column for column: string values are trimmed of trailing
        /// spaces, and the int UPDATED column is converted into the SmartDate.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
  
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            LoadProperty(ParentIdProperty, dr.GetString("PARENT_ID").TrimEnd());
            LoadProperty(MediaNameProperty, dr.GetString("MEDIA_NAME").TrimEnd());
            LoadProperty(MediaTypeProperty, dr.GetString("MEDIA_TYPE").TrimEnd());
            LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
            LoadProperty(UrlProperty, dr.GetString("URL").TrimEnd());
            LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }


        #endregion
        #endregion
        #endregion

    }

}
