/*
 * Names the class properties that exchange settings refer to, numbered by order from Name at 0 to
 * SupportMultiAttachment at 19. A member inserted anywhere but the end changes the values of all
 * members after it.
 */
namespace SelroLia.DOCs.Model.DataExchange.Settings
{
    public enum ClassProperties
    {
        Name,
        Comment,
        Icon,
        Sealed,
        Abstract,
        UseBaseClassIcon,
        CanCreateInRoot,
        PropertiesDisplayType,
        CreateFromPrototype,
        SupportsSaveAndCreate,
        ChangeCommandVisible,
        UniqueIndex,
        StageScheme,
        DefaultStage,
        Attributes,
        CanChange,
        InheritMasterClasses,
        Hidden,
        ObjectFormat,
        SupportMultiAttachment,

    }
}
