/*
 * Enumerations of scopes and contexts for code completion in the editor's languages.
 * MetaCodeCompletionProvider maps brace depth to an EMetaScope, then refines it to an EMetaContext
 * that decides which items are offered.
 */
namespace Essential.Editor.CodeCompletion
{
    public enum EMetaContext
    {
        InitialContext,
        NameSpaceContext,
        ClassContext,
        IdContext,
        PropertyDeclarationContext,
        Unknow
    }

    public enum ETrxContext
    {
        InitialContext,
        NameSpaceContext,
        TransformationContext,
        StatementContext,
        IdContext,
        Unknow
    }

    public enum EMetaScope
    {
        Global,
        Namespace,
        Class
    }
    public enum ETrxScope
    {
        Global,
        Namespace,
        Transformation,
        StringTemplate
    }

    public enum EEssentialScope
    {
        Global,
        Namespace,
        Instance,
        PropertyValue
    }
}
