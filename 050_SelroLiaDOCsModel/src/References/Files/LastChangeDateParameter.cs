/*
 * Reports a read-only last-change date for a file reference. The date comes from the server, but
 * when the owning reference is a file checked out by the current user and its local copy exists,
 * that file's last write time is used instead. UpdateFromFile copies the live time into the stored
 * date and marks the parameter modified, while IsFileModified compares the stored and live values.
 */
using System;
using System.IO;

using SelroLia.DOCs.Common.Comparers;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Files
{
    public class LastChangeDateParameter : Parameter
    {
        private DateTime date;

        internal LastChangeDateParameter(ParameterCollection owner, ParameterInfo info)
            : base(owner, info)
        {
        }

        public override bool IsNull
        {
            // DateTime.MinValue is the "no date" marker, whether nothing was stored or the server
            // sent a non-DateTime value.
            get { return GetDateTime() == DateTime.MinValue; }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        internal bool IsFileModified
        {
            get { return !DateTimeComparison.WithoutMilliseconds(date, GetDateTime()); }     
        }

        private FileReferenceObject ReferenceObject
        {
            get
            {
                // The cast throws if the owner is not ReferenceObjectParameters or its Object is
                // not a FileReferenceObject.
                return (FileReferenceObject)((ReferenceObjectParameters)Owner).Object;
            }
        }

        public override DateTime GetDateTime()
        {
            if (ReferenceObject.IsFile && ReferenceObject.IsCheckedOutByCurrentUser)
            {
                string localPath = ReferenceObject.LocalPath;

                if (!string.IsNullOrEmpty(localPath))
                {
                    FileInfo info = new FileInfo(localPath);

                    if (info.Exists)
                        return info.LastWriteTime;
                }
            }

            // Used when the file is not checked out here, has no local path, or its local copy is
            // missing.
            return date;
        }

        protected override object GetValue()
        {
            {
                DateTime result = GetDateTime();

                // MinValue becomes null, so the value and IsNull agree.
                return result == DateTime.MinValue ? null : (object)result;
            }
        }

        protected override void SetValue(object value)
        {
            throw new NotSupportedException();
        }

        protected override object GetServerValue()
        {
            return GetDateTime();
        }

        protected override void SetServerValue(object value)
        {
            // Any non-DateTime value, including null, is stored as MinValue and later reads as
            // null.
            date = value is DateTime ? (DateTime)value : DateTime.MinValue;
        }

        protected override object GetEmptyValue()
        {
            return default(DateTime);
        }

        internal void UpdateFromFile()
        {
            DateTime newDate = GetDateTime();

            // Repeated calls on an unchanged file leave the modified flag alone.
            if (newDate != date)
            {
                date = newDate;

                SetModified(true);
            }
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.DateTime;
        }
    }
}
