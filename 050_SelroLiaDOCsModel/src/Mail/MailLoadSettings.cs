/*
 * Settings for loading mail items: paging by start index and count, which parts to load, an object
 * key and a filter.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Mail;

public class MailLoadSettings
{
    public int Count { get; set; }

    public int Startindex { get; set; }

    public bool LoadBody { get; set; }
    
    public bool LoadToUsers { get; set; }
    
    public bool LoadFromUser { get; set; }

    public ObjectKey ObjectKey { get; set; }

    public Filter Filter { get; set; }
}
