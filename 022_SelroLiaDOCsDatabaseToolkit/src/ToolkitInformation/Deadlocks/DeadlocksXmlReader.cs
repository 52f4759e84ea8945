/*
 * Turns deadlock report XML into ToolkitDeadlockInformation objects, one per deadlock element
 * found under event/data/value. The string overload parses the text with XML resolvers turned off
 * and hands the document to the XmlDocument overload. For each deadlock, processes are read and
 * sorted into victims and others, key locks and then row-id locks are read, and AnalyzeProcesses
 * runs last. It must run last because it needs both the resources and the processes to be filled.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.DatabaseToolkit.Deadlocks;
using System;

namespace SelroLia.DOCs.DatabaseToolkit.ToolkitInformation.Deadlocks
{
	public static class DeadlocksXmlReader
	{
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		public static List<ToolkitDeadlockInformation> ReadDeadlockInformation(string deadlockXmlReport)
		{
			// With the resolvers null on both the document and the reader, references to external
			// resources in the report are not fetched.
			var xmlDoc = new XmlDocument { XmlResolver = null };

			using (var stringReader = new StringReader(deadlockXmlReport))
			using (var reader = XmlReader.Create(stringReader, new XmlReaderSettings { XmlResolver = null }))
				xmlDoc.Load(reader);

			return ReadDeadlockInformation(xmlDoc);
		}

		[DatabasePlatform(DatabaseEngine.AllSupported)]
		public static List<ToolkitDeadlockInformation> ReadDeadlockInformation(XmlDocument deadlockXmlReport)
		{
			var result = new List<ToolkitDeadlockInformation>();
			
			if (deadlockXmlReport == null)
				return result;

			// The path is relative to the document, so the root element must be "event". A null
			// document or no matching node returns an empty list.
			var deadlockNodes = deadlockXmlReport.SelectNodes("event/data/value/deadlock");

			if (deadlockNodes.Count == 0)
				return result;

			foreach (XmlNode deadlockNode in deadlockNodes)
			{
				var toolkitInfo = ReadDeadlockNode(deadlockXmlReport, deadlockNode);
				result.Add(toolkitInfo);
			}

			return result;
		}

		private static ToolkitDeadlockInformation ReadDeadlockNode(XmlDocument deadlockXmlReport, XmlNode deadlockNode)
		{
			var toolkitDlInfo = new ToolkitDeadlockInformation();

			// Информация о процессах и о жертвах дэдлока
			ReadProcessNodes(deadlockXmlReport, deadlockNode, toolkitDlInfo);

			// Информация о заблокированных ресурсах
			ReadDeadlockResources(deadlockNode, toolkitDlInfo);

			// Анализ информации в дэдлоке
			toolkitDlInfo.AnalyzeProcesses();

			return toolkitDlInfo;
		}

		/// <summary>
		/// Both process lists are created only when at least one process element exists. Otherwise
		/// they stay null, and AnalyzeProcesses skips them.
		/// </summary>
		private static void ReadProcessNodes(XmlDocument deadlockXmlReport, XmlNode deadlockNode, ToolkitDeadlockInformation toolkitDlInfo)
		{
			var processNodes = deadlockNode.SelectNodes("process-list/process");

			if (processNodes.Count == 0)
				return;

			toolkitDlInfo.VictimProcessList = new List<DeadlockProcess>();
			toolkitDlInfo.ProcessList = new List<DeadlockProcess>();

			foreach (var processNode in processNodes)
			{
				var process = ReadProcessNode((XmlNode)processNode);

				// The victim check searches the victim lists of every deadlock in the document,
				// not only the current one.
				if (IsVictimProcess(deadlockXmlReport, process.Id))
					toolkitDlInfo.VictimProcessList.Add(process);
				else
					toolkitDlInfo.ProcessList.Add(process);
			}
		}

		/// <summary>
		/// The process is built by deserializing the element's outer XML through XmlHelper. Sql is
		/// then set from the trimmed inputbuf text, if that element is present.
		/// </summary>
		private static DeadlockProcess ReadProcessNode(XmlNode processNode)
		{
			var deadlockProcess = XmlHelper.Deserialize<DeadlockProcess>(processNode.OuterXml);

			// Читаем SQL-текст дэдлока
			ReadProcessDeadlockSql(processNode, deadlockProcess);

			return deadlockProcess;
		}

		private static void ReadProcessDeadlockSql(XmlNode processNode, DeadlockProcess deadlockProcess)
		{
			var inputbufNode = processNode.SelectSingleNode("inputbuf");

			if (inputbufNode != null)
				deadlockProcess.Sql = inputbufNode.InnerText.Trim();
		}

		private static bool IsVictimProcess(XmlDocument deadlockXmlReport, string processID)
		{
			var xpath = "event/data/value/deadlock/victim-list/victimProcess[@id='" + processID + "']";
			return deadlockXmlReport.SelectSingleNode(xpath) != null;
		}

		/// <summary>
		/// Key locks are read before row-id locks, so LockedResources lists them in that order.
		/// </summary>
		private static void ReadDeadlockResources(XmlNode deadlockNode, ToolkitDeadlockInformation toolkitDlInfo)
		{
			ReadKeyLocks(deadlockNode, toolkitDlInfo);
			ReadRidLocks(deadlockNode, toolkitDlInfo);
		}

		private static void ReadKeyLocks(XmlNode deadlockNode, ToolkitDeadlockInformation toolkitDlInfo)
		{
			ProcessLockedResourceNodes<KeyLock>(deadlockNode, "resource-list/keylock", toolkitDlInfo);
		}

		private static void ReadRidLocks(XmlNode deadlockNode, ToolkitDeadlockInformation toolkitDlInfo)
		{
			ProcessLockedResourceNodes<RidLock>(deadlockNode, "resource-list/ridlock", toolkitDlInfo);
		}

		private static void ProcessLockedResourceNodes<T>(XmlNode deadlockNode, string searchPattern, ToolkitDeadlockInformation toolkitDlInfo)
			where T : ItemLock
		{
			var lockNodes = deadlockNode.SelectNodes(searchPattern);

			if (lockNodes.Count == 0)
				return;

			// The list is created by the first resource type that has nodes and is then shared
			// with the second. If neither type has nodes, LockedResources stays null.
			toolkitDlInfo.LockedResources = toolkitDlInfo.LockedResources ?? new List<ItemLock>();

			foreach (var keylockNode in lockNodes)
			{
				// Each node is deserialized as the concrete lock type T and stored as its ItemLock
				// base.
				var deadlockResource = XmlHelper.Deserialize<T>(((XmlNode)keylockNode).OuterXml);
				toolkitDlInfo.LockedResources.Add(deadlockResource);
			}
		}
	}
}
