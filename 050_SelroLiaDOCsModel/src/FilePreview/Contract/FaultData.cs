/*
 * Flattens an exception and its chain of inner exceptions into two serializable lists that serve
 * as WCF fault detail. Index i in both lists describes the same exception, outermost first, and a
 * null exception leaves both lists empty.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	[DataContract]
	public class FaultData
	{
		public FaultData(Exception e)
		{
			Messages = new List<String>();
			StackTraces = new List<String>();

			if (e == null)
				return;

			AddExceptionData(e);
		}

		[DataMember]
		public List<String> Messages { get; set; }

		[DataMember]
		public List<String> StackTraces { get; set; }

		private void AddExceptionData(Exception e)
		{
			Messages.Add(String.Format("[{0}] {1}", e.GetType().Name, e.Message));
			StackTraces.Add(e.StackTrace);

			if (e.InnerException != null)
			{
				AddExceptionData(e.InnerException);
			}
		}
	}
}
