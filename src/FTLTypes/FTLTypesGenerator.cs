/*
 * Turns the project's API sources into CODESYS native XML through a native wrapper and imports
 * that XML into an FTLTypes folder under the active application. GenerateFTLTypes gets the text
 * from GetFtlTypesCodesysString, which stops early when the FTLTypes source is empty. Errors
 * reported by the wrapper land in a static error queue that is cleared before each wrapper call
 * and inspected afterwards. Unless those errors fail validation or there is nothing at all, the
 * folder is found or created, the text is written to a temporary .export file, and the import
 * service result is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.ObjectCommands;
using Zallevia.Robotics.CSWrapperInterfaces;
using Zallevia.Robotics.FTLValidation;
using Zallevia.Robotics.FTLValidation.Interface;
using Zallevia.Robotics.Helper;
using CSharpWrapperZalleviaTeachLanguage;

namespace Zallevia.Robotics.FTLTypes
{
    public class FTLTypesGenerator
    {
        private static readonly Guid GUID_FOLDEROBJECT = new Guid("{738BEA1E-99BB-4f04-90BB-A7A567E74E3A}");
        private static readonly ErrorLogger _errorLogger = new ErrorLogger();

        public NativeXmlImportResult GenerateFTLTypes(int projectHandle, out bool isEmpty)
        {
            //erzeugten FtlTypes.cpp Inhalt holen und in temp-Datei schreiben
            string xmlContent = GetFtlTypesCodesysString(projectHandle, out isEmpty);

            // Empty output with no logged errors means there is nothing to import, which is
            // reported as Canceled.
            if (string.IsNullOrEmpty(xmlContent) && _errorLogger?.ErrorQueue?.Count == 0)
            {
                return NativeXmlImportResult.Canceled;
            }

            // For empty output with errors, the first queued code builds the wrapper result, which
            // the validator interprets together with all queued errors.
            if (string.IsNullOrEmpty(xmlContent) && _errorLogger?.ErrorQueue?.Count > 0)
            {
                FTLValidator validator = new FTLValidator(true);
                List<IFTLValidationResult> validationResults = new List<IFTLValidationResult>();
                CSharpWrapperFTLResult wrapperResult = new CSharpWrapperFTLResult(_errorLogger.ErrorQueue.First().Code, null);
                validator.InterpretValidationResult(wrapperResult, validationResults, _errorLogger.ErrorQueue.ToArray(), "FTLTypesGenerator.api", null, null, null, null, null);
                // Only the first validation result decides. If it is invalid, the queue is cleared
                // and Error is returned; otherwise the method goes on to import the empty content.
                if (validationResults.Any() && !validationResults.First().IsValid)
                {
                    _errorLogger.ErrorQueue.Clear();
                    return NativeXmlImportResult.Error;
                }
            }

            //FTLTypes.export in Projekt importieren
            IPSNode parent = APEnvironment.ObjectMgr.GetProjectStructure(projectHandle).FindNode(CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle),
                true);

            //FTLTypes-Folder existiert schon?
            List<IPSNode> folderNodes = parent.GetNodes().Where(c => c.IsFolder && c.GetName(false) == FTLHelper.FTLTYPES_FOLDER_NAME).ToList();
                
            IPSNode importFolder;

            // Folders are matched by exact name among the direct children of the application node,
            // and the first match is reused if several exist.
            if (!folderNodes.Any())
            {
                //Folder anlegen
                IFolderObject folderobj = ComponentManager.Singleton.CreateInstance<IFolderObject>(GUID_FOLDEROBJECT);
                importFolder = parent.AddNode(Guid.NewGuid(), folderobj, FTLHelper.FTLTYPES_FOLDER_NAME, -1);
            }
            else
            {
                importFolder = folderNodes.First();
            }

            // Path.GetTempFileName creates a zero-byte file, but the returned path gets ".export"
            // appended, so the content is written to a separate, new file next to it. Both files
            // are deleted after the import, also when it fails.
            string tmpFile=CreateTmpExportFile();
            try
            {
                // UpdateTmpFile appends, so the .export file is created by the first write.
                UpdateTmpFile(tmpFile, xmlContent);
                return APEnvironment.NativeXmlImportService.Import(importFolder, new string[] { tmpFile }, FilterEntries, null);
            }
            finally
            {
                // Path.ChangeExtension with null drops the last extension, turning
                // tmp1A2B.tmp.export back into tmp1A2B.tmp, the zero-byte file that
                // GetTempFileName created.
                File.Delete(tmpFile);
                File.Delete(Path.ChangeExtension(tmpFile, null));
            }
        }

        private ISVObjectStreamEntry[] FilterEntries(ISVObjectStreamEntry[] entries)
        {
            return entries;
        }

        private static string CreateTmpExportFile()
        {
            string tmpfile = string.Empty;
            try
            {
                tmpfile = Path.GetTempFileName();
                FileInfo fi = new FileInfo(tmpfile);
                // Setting Temporary replaces the file's other attributes. Failures here and during
                // creation are rethrown as FileLoadException, which the command maps to a
                // temp-file message.
                fi.Attributes = FileAttributes.Temporary;
            }
            catch (Exception ex)
            {
                throw new FileLoadException("Unable to create TEMP file or set its attributes: " + ex.Message);
            }

            // Example: "C:\Temp\tmp1A2B.tmp" becomes "C:\Temp\tmp1A2B.tmp.export".
            return tmpfile + ".export";
        }

        private static void UpdateTmpFile(string tmpFile, string content) 
        {
            StreamWriter writer = null;

            try
            {
                writer = File.AppendText(tmpFile);
                writer.Write(content);
                writer.Flush();
            }
            catch (Exception ex)
            {
                throw new FileLoadException(ex.Message);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }
        /// <summary>
        /// Generiert den Code aus den Defaults (Defaults + Teach/Special + Agencys/Initializer)
        /// Keine Codegenerierung wenn Quellen sind leer! Kann nur zu neuem FtlTypes.cpp führen, was nicht beabsichtigt ist bei einer leeren Laufzeitumgebung
        /// </summary>
        private string GetFtlTypesCodesysString(int projectHandle, out bool isFtlTypesEmpty)
        {
            CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);
            List<api> apiSources = ApiHelper.GetApiSources(false);
            // Example: an entry named FTLTypes with a null or empty api_source sets the empty flag
            // and skips the wrapper; if no FTLTypes entry exists, generation goes ahead with all
            // sources.
            bool ftlTypesIsPresent = apiSources.Any(a => a.api_filename == FTLTypesObject.DefaultName);
            bool ftlTypesSourceIsEmpty = string.IsNullOrEmpty((from a in apiSources where a.api_filename == FTLTypesObject.DefaultName select a).FirstOrDefault()?.api_source);
            if (ftlTypesIsPresent && ftlTypesSourceIsEmpty) {
                isFtlTypesEmpty = true;
                return string.Empty;
            }
            isFtlTypesEmpty = false;
            string[] codeSysStrings = GetCodesysString(apiSources != null ? apiSources.ToList() : null);
            // Of the strings the wrapper returns, only the last is used as the export content, and
            // a null array yields null.
            return codeSysStrings?.LastOrDefault();
        }

        /// <summary>
        /// These attributes let corrupted-state exceptions raised in native code be caught here on
        /// .NET Framework; both catches rethrow them unchanged.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        private static string[] GetCodesysString(List<api> apiSources)
        {
            // The queue is cleared before each wrapper call, so afterwards it holds only this
            // run's errors, which GenerateFTLTypes then inspects.
            _errorLogger.ErrorQueue.Clear();
            try
            {
                var csharpWrapperFtlAdapter = new CSharpWrapperFTLAdapter();

                return csharpWrapperFtlAdapter.GetCODESYSString(_errorLogger.ErrorLoggingCallback, apiSources, new Allocator_HGlobal());
            }
            catch (VersionNotFoundException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
