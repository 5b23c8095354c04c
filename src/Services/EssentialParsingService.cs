/*
 * Parses editor buffers and files with one of three parsers chosen by file kind, builds model
 * info, sends each result to the model explorer, then runs model checks. Edits arrive through
 * Parse with content and editor: RequestParse starts a worker thread only when no parse is
 * running, and later requests just replace the newest content stored per file. After each
 * background parse the worker waits 250 ms and ExecutePendingParserRequest either parses the next
 * pending file or resets the counter. The file-only Parse overload runs DoParsingWork on the
 * caller's thread. lockingObject guards parseRequests, DicFiles, DicEditors and lastRequestedFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Essential.Core;
using Essential.Core.Naming;
using Essential.Core.Services;
using Essential.Model.EssentialLang;
using Essential.Model.StringTemplate;
using Essential.Model.Trx;
using Essential.Parser;
using Essential.Parser.ModelCheck;
using Essential.Runtime;

namespace Essential.Editor.Services
{
	public class EssentialParsingService : IParsingService
	{
		/// <summary>
		/// Each parser is created once in the constructor and reused for every parse, on whichever
		/// thread runs it.
		/// </summary>
		EssentialParser2 essentialParser;
		StringTemplateParser2 stParser;
		TrxParser2 trxParser;

        IResourceLocator ResourceLocator;
		IErrorReporter ErrorReporter;
		IModelExplorerService ModelExplorer;

		Thread lastParsingAction;
		/// <summary>
		/// Count of parse requests since the running background parse started; 0 means none is
		/// running, so the request that raises it to 1 starts one.
		/// </summary>
		int parseRequests = 0;

        /// <summary>
        /// Last result stored per file by DoParsingWork, null when that parse had errors; passed to
        /// ModelChecker.Check.
        /// </summary>
        Dictionary<string, IModel> ParsedFiles = new Dictionary<string, IModel>();
		
		public EssentialParsingService(IErrorReporter reporter, IModelExplorerService modelExplorer, 
		                               IResourceLocator resourceLocator)
		{
			this.ErrorReporter = reporter;
			this.ModelExplorer = modelExplorer;
			this.ResourceLocator = resourceLocator;
			
			// Memory warm-up time
            essentialParser = new EssentialParser2();
            essentialParser.CreateParser();

            stParser = new StringTemplateParser2();
            stParser.CreateParser();

            trxParser = new TrxParser2();
            trxParser.CreateParser();
		}
		
		public void Clear()
		{
			// Clearing every parsed local info 
            ResourceLocator.Clear();

		}
		
		/// <summary>
		/// Always returns null; the result arrives later through the model explorer and the error
		/// reporter.
		/// </summary>
		public IModel Parse(string file, string content, IEditorService editorService)
		{
			// request the parse action to be done in background 
			RequestParse(file, content, editorService);
			return null;
		}

		/// <summary>
		/// Synchronous: reads the file from disk, falls back to the service's reporter when none is
		/// given, and has no editor to decorate.
		/// </summary>
		public IModel Parse(string file, IErrorReporter errorReporter)
		{
			string content = File.ReadAllText(file);
			
			IParser2 parser = GetParserToUse(file);

			ParseInformation data = new ParseInformation();
			data.Parser = parser;
			data.FileName = file;
			data.Input = content;
			data.ErrorReporter = errorReporter ?? ErrorReporter;
			data.ModelExplorer = ModelExplorer;
			data.EditorService = null; // no available editor to decorate
			data.ResourceLocator = this.ResourceLocator;
			
			return DoParsingWork(data);
		}
		
		/// <summary>
		/// Null for any file kind not listed, which makes DoParsingWork return null without
		/// parsing.
		/// </summary>
		private IParser2 GetParserToUse(string file)
		{
			IParser2 parser = null;

			if (Utils.IsEssentialMetamodeFile(file) || Utils.IsEssentialModelFile(file))
				parser = essentialParser;
			else if (Utils.IsTemplateFile(file))
				parser = stParser;
			else if (Utils.IsTransformationFile(file) || Utils.IsControlFile(file))
				parser = trxParser;
			
			return parser;
		}

		private void RequestParse(string file, string content, IEditorService editorService)
		{
			int currentParseRequestsValue;
			lock (lockingObject)
			{
				// Every request stores its content, replacing older unparsed content for the same
				// file, and records its editor.
				currentParseRequestsValue = ++this.parseRequests;
				DicFiles[file] = content;
				DicEditors[file] = editorService;
				lastRequestedFile = file;
			}
			
			// Only the request that lifts the counter from 0 to 1 parses directly; the others
			// leave their content for the worker.
			if (currentParseRequestsValue == 1)
			{
				ParseFile(file, content, editorService);
				
				lock (lockingObject)
				{
					// This content is already being parsed, so it is taken out of the pending set.
					DicFiles.Remove(file);
				}
			}
		}
		
		/// <summary>
		/// Runs on the worker thread; resetting the counter to 0 lets the next request start a
		/// fresh parse, while a follow-up parse keeps it at 1 as the one running.
		/// </summary>
		private void ExecutePendingParserRequest(string file, IEditorService editorService)
		{
			string content = null;
            
			// The newest stored content of each file is reparsed in turn, that of the file asked
			// for last at the end, so its errors and model are the ones left shown.
			lock (lockingObject)
			{
				if (DicFiles.Count > 0)
				{
					// E.g. with a and b pending and b asked last, a is parsed now and b on the
					// next pass; with nothing pending, file stays the one just parsed, its key is
					// absent, content stays null and the counter drops to 0.
					file = DicFiles.Keys.FirstOrDefault(f => f != lastRequestedFile) ?? lastRequestedFile;
					editorService = DicEditors[file];
				}
				if (DicFiles.ContainsKey(file))
				{
					content = DicFiles[file];
					DicFiles.Remove(file);
				}
				this.parseRequests = content != null ? 1 : 0;
			}
			
			if (content != null)
			{
				ParseFile(file, content, editorService);
			}
		}
		
		object lockingObject = new object();
		/// <summary>
		/// Newest unparsed content per file; one entry per file, so several edits made during a
		/// parse become a single later parse.
		/// </summary>
		Dictionary<string, string> DicFiles = new Dictionary<string, string>();
		/// <summary>
		/// The editor of each file in DicFiles.
		/// </summary>
		Dictionary<string, IEditorService> DicEditors = new Dictionary<string, IEditorService>();
		string lastRequestedFile;
		
		private void ParseFile(string fileName, string content, IEditorService editorService)
		{
			IParser2 parser = GetParserToUse(fileName);
			
			// The shared reporter is cleared before each background parse, so earlier parses'
			// errors don't linger.
			ErrorReporter.Clear();
			
			ParseInformation info = new ParseInformation();
			info.Parser = parser;
			info.FileName = fileName;
			info.Input = content;
			info.ErrorReporter = ErrorReporter;
			info.ModelExplorer = ModelExplorer;
			info.EditorService = editorService;
			info.ResourceLocator = this.ResourceLocator;
			
			// The next parse is started from the end of this thread, so background parses run one
			// after another.
			Thread actionExecutor = new Thread(WorkingParser);
			actionExecutor.Start(info);
			lastParsingAction = actionExecutor;
		}

		private void WorkingParser(object obj)
		{
			ParseInformation data = (ParseInformation)obj;
			DoParsingWork(data);
			
			// The pause lets edits made just after a parse collect in DicFiles, so a burst of
			// typing ends in one parse of the newest text.
			Thread.Sleep(250);
			ExecutePendingParserRequest(data.FileName, data.EditorService);

		}

		
		delegate void PendingRequestDelegate(string file, IEditorService editorService);

		private IModel DoParsingWork(ParseInformation data)
		{
			EssentialFile saEssential = null;
			STGroup saGroup = null;
            TransformationFile saTransformation = null;
            IModel outputElement = null;

			try
			{
				if (data.Parser == null)
					return null;

				// A CustomErrorReporter is pointed at this file and, when there is an editor, at
				// its text control before parsing.
				CustomErrorReporter tmpErrorReporter = data.ErrorReporter as CustomErrorReporter;
				if (tmpErrorReporter != null) {

					if (data.EditorService != null)
						tmpErrorReporter.Editor = data.EditorService.Editor as ICSharpCode.TextEditor.TextEditorControl;
					
					tmpErrorReporter.CurrentFileName = data.FileName;
				}
				// Each branch parses, builds model info on the result and hands it to the explorer
				// under the file name; only one of the three locals is set.
				if (Utils.IsEssentialMetamodeFile(data.FileName) || Utils.IsEssentialModelFile(data.FileName)) {
					saEssential = data.Parser.Parse(data.FileName, data.Input, data.ErrorReporter) as EssentialFile;
					ModelInfoBuilder.BuildModel(saEssential);
					
					data.ModelExplorer.Update(data.FileName, saEssential);
				} else if (Utils.IsTemplateFile(data.FileName)) {
					saGroup = data.Parser.Parse(data.FileName, data.Input, data.ErrorReporter) as STGroup;
					ModelInfoBuilder.BuildModel(saGroup);
					
					data.ModelExplorer.Update(data.FileName, saGroup);
                } else if (Utils.IsControlFile(data.FileName) || Utils.IsTransformationFile(data.FileName)) {
                    saTransformation = data.Parser.Parse(data.FileName, data.Input, data.ErrorReporter) 
                        as TransformationFile;
					ModelInfoBuilder.BuildModel(saTransformation);
					
					data.ModelExplorer.Update(data.FileName, saTransformation);
				}
			}
			catch (Exception ex)
			{
                ((CustomErrorReporter)data.ErrorReporter).ShowError(ex);
			}

			try
			{
                // The file's old entry is dropped first, so ParsedFiles holds no earlier result
                // for it during the check; the new one is stored below.
                if (ParsedFiles.ContainsKey(data.FileName)) {
                    ParsedFiles.Remove(data.FileName);
                }
                
			 	// Check if the input file is a file that needs to be validated
				if (Utils.IsParseableFile(data.FileName))
				{
					// Only check if the there are no errors
					if (!data.ErrorReporter.HasErrors && saEssential != null)
					{
                        // Check the Essential model
                        ModelChecker.Check(ParsedFiles, data.FileName, saEssential, data.ErrorReporter, 
						                   data.ResourceLocator);

                        outputElement = saEssential;

					}
                    else if (!data.ErrorReporter.HasErrors && saTransformation != null)
					{
                        // Check the Transformation
                        ModelChecker.CheckTrx(data.FileName, saTransformation, data.ErrorReporter, data.ResourceLocator);

                        outputElement = saTransformation;

					}
                    else if (!data.ErrorReporter.HasErrors && saGroup != null) {

                        outputElement = saGroup;
                    }

                    // Needed to log errors for the imported files
					data.ResourceLocator.AddParsedFileModel(data.FileName, outputElement, false);
                    // With errors outputElement stays null, so the resource locator and
                    // ParsedFiles both record null for this file.
                    ParsedFiles[data.FileName] = outputElement;

					return outputElement;
				}
            }
            catch (Exception ex)
            {
				// An inner exception is reported before the outer one, so both messages appear.
				if (ex.InnerException != null) {
					((CustomErrorReporter)data.ErrorReporter).ShowError(ex.InnerException);
				}

				((CustomErrorReporter)data.ErrorReporter).ShowError(ex);
				return null;
            }
			
			// Reached for files IsParseableFile rejects: an essential or template model is
			// returned unchecked, otherwise null.
			if (saEssential != null) return saEssential;
			if (saGroup != null) return saGroup;
			
			return null;
		}
	}
}
