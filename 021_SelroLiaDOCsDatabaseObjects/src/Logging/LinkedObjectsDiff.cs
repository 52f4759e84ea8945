/*
 * Compares two snapshots of links and returns, for each link, the linked objects that were removed
 * or added. Links and objects are matched with the == operator. Objects found in a source link but
 * not in its destination counterpart are cloned and tagged DELETE_LINK; objects in a destination
 * link but not in its source counterpart are cloned and tagged CREATE_LINK. Both passes add into
 * one shared list of link copies, and PrepareResult then drops unchanged links, merges entries
 * that share Name and TableName, and sorts each merged list. A null argument gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.DatabaseObjects.Logging;

internal static class LinkedObjectsDiff
{
    public static List<LogLinkXML> GetDiff(IReadOnlyCollection<LogLinkXML> source,IReadOnlyCollection<LogLinkXML> destination)
    {
        List<LogLinkXML> resultDiff = new();
        if (source == null || destination == null)
        {
            return resultDiff;
        }

        // The deleted pass must run first, because the added pass looks up the entries it created
        // so both kinds of change for one link end up on the same entry.
        GetDeletedLinks(source, destination, resultDiff);
        GetAddedLinks(source, destination, resultDiff);
        // Entries whose LinkedObjects stayed empty are removed here, so links that did not change
        // never reach the log.
        resultDiff = PrepareResult(resultDiff);

        return resultDiff;
    }

    private static List<LogLinkXML> PrepareResult(IReadOnlyCollection<LogLinkXML> resultDiff)
    {
        List<LogLinkXML> notEmptyLinks = resultDiff.Where(l => l.LinkedObjects.Count != 0).ToList();
        List<LogLinkXML> groupedLinks = new(notEmptyLinks.Count);

        foreach (LogLinkXML referencesWithLink in notEmptyLinks)
        {
            // By construction groupedLinks holds at most one entry per Name and TableName pair, so
            // this SingleOrDefault finds at most one match.
            LogLinkXML logLink = groupedLinks.SingleOrDefault(dl => dl.Name == referencesWithLink.Name && dl.TableName == referencesWithLink.TableName);

            if (logLink == null)
            {
                logLink = referencesWithLink;
                groupedLinks.Add(logLink);
            }
            else
            {
                // Merging adds into the first entry's own list, which changes that object in
                // place.
                logLink.LinkedObjects.AddRange(referencesWithLink.LinkedObjects);
            }
        }

        foreach (LogLinkXML groupedLink in groupedLinks)
        {
            // Each list is sorted using the linked objects' own ordering, so the result order does
            // not depend on input order.
            groupedLink.LinkedObjects.Sort();
        }

        return groupedLinks;
    }

    private static void GetDeletedLinks(IReadOnlyCollection<LogLinkXML> source,
        IReadOnlyCollection<LogLinkXML> destination,
        List<LogLinkXML> resultDiff)
    {
        foreach (LogLinkXML sourceLogLink in source)
        {
            // SingleOrDefault throws if two entries already match, so each link should appear at
            // most once in the source.
            LogLinkXML resultLink = resultDiff.SingleOrDefault(l => l == sourceLogLink);
            if (resultLink == null)
            {
                resultLink = new LogLinkXML(sourceLogLink);
                resultDiff.Add(resultLink);
            }

            LogLinkXML destLogLink = destination.SingleOrDefault(dl => dl == sourceLogLink);
            // When the destination has no matching link, a copy of the source link is used
            // instead, so the inner lookup still has a list to search.
            if (destLogLink == null)
            {
                destLogLink = new LogLinkXML(sourceLogLink);
            }

            foreach (LogLinkedObjectXML srcLogLinkedObject in sourceLogLink.LinkedObjects)
            {
                LogLinkedObjectXML dstLogLinkedObject = destLogLink.LinkedObjects.FirstOrDefault(l => l == srcLogLinkedObject);
                if (dstLogLinkedObject == null)
                {
                    LogLinkedObjectXML deletedLinkedObject = srcLogLinkedObject.Clone();
                    deletedLinkedObject.Action = "DELETE_LINK";
                    resultLink.LinkedObjects.Add(deletedLinkedObject);
                }
            }
        }
    }

    private static void GetAddedLinks(IReadOnlyCollection<LogLinkXML> source,
        IReadOnlyCollection<LogLinkXML> destination,
        List<LogLinkXML> resultDiff)
    {
        foreach (LogLinkXML dstLogLink in destination)
        {
            // This finds the entry the deleted pass made for the same link, so CREATE_LINK and
            // DELETE_LINK entries share one result link.
            LogLinkXML resultLink = resultDiff.SingleOrDefault(l => l == dstLogLink);
            if (resultLink == null)
            {
                resultLink = new LogLinkXML(dstLogLink);
                resultDiff.Add(resultLink);
            }

            LogLinkXML dstLink = source.SingleOrDefault(l => l == dstLogLink);
            // When the source has no matching link, a copy of the destination link stands in, just
            // as in the deleted pass.
            if (dstLink == null)
            {
                dstLink = new LogLinkXML(dstLogLink);
            }

            foreach (LogLinkedObjectXML dstLogLinkedObject in dstLogLink.LinkedObjects)
            {
                LogLinkedObjectXML destLogLinkedObject = dstLink.LinkedObjects.FirstOrDefault(l => l == dstLogLinkedObject);
                if (destLogLinkedObject == null)
                {
                    LogLinkedObjectXML createdLinkedObject = dstLogLinkedObject.Clone();
                    createdLinkedObject.Action = "CREATE_LINK";
                    resultLink.LinkedObjects.Add(createdLinkedObject);
                }
            }
        }
    }
}
