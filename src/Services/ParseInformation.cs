/*
 * Bundles a parser, a file name, an input string, and the error-reporting, model-explorer, editor
 * and resource-locator services into one value type.
 */
using Essential.Core;
using Essential.Core.Services;

namespace Essential.Editor.Services
{
    internal struct ParseInformation
    {
        public IParser2 Parser;

        public string FileName;

        public string Input;

        public IErrorReporter ErrorReporter;

        public IModelExplorerService ModelExplorer;

        public IEditorService EditorService;

        public IResourceLocator ResourceLocator;
    }

    
}
