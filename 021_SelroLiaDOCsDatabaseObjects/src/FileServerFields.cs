/*
 * Holds four fixed Guid identifiers for file-server fields. As static readonly fields, each is
 * created once when the class initializes and is shared by every caller.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects
{
	public static class FileServerFields
	{
		public static readonly Guid FileServerName = new Guid("{B2E48C9E-0E76-42D1-BD60-1541BC9580FB}");
		public static readonly Guid FileServerAddress = new Guid("{C616A3C9-4008-4EA4-A7B6-742AFF92D5C6}");
		public static readonly Guid ServerPlaceAddress = new Guid("{15E60AAD-D5BA-40C9-8E80-6E3062A884B4}");
		public static readonly Guid DefaultServer = new Guid("{DAEC5E53-89E1-4CFF-B9F4-FD7C9441AABD}");
	}
}
