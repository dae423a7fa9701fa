/*
 * Assembles the list of API declaration sources for the active application. Each source is an api
 * entry that pairs a file name with its declaration text and a flag for whether VAR_GLOBAL blocks
 * are allowed. GetApiSources first checks that the active application object can be read. It then
 * takes the sources loaded from the library, falls back to the built-in default text when none
 * were loaded, and appends the built-in extension text. Finally it adds entries for the global
 * variable list and the types object when no entry of those names is present, and
 * HasCompileContext decides whether the fallback is reported to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core;
using Zallevia.Robotics.Resources;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.LanguageModel;
using CSharpWrapperZalleviaTeachLanguage;
using Zallevia.Robotics.Robot.FtlGvl;
using Zallevia.Robotics.FTLTypes;
using Zallevia.Robotics.FTLValidation;

namespace Zallevia.Robotics.Helper
{
    public static partial class ApiHelper
    {
        /// <summary>
        /// Built-in declaration text, used only when the library yields no API sources. It declares
        /// position classes, motion and dynamics functions, reference-system and tool classes,
        /// robot-mode and axis types, message and stop functions, and conveyor and pallet classes
        /// with extern methods. It also contains a VAR_GLOBAL EXTERN block, which is why its entry
        /// allows global variables; lines are separated by CR LF.
        /// </summary>
        internal static readonly string API_SOURCE_DEFAULT_STRING = "\r\nCLASS POSITION\r\nEND_CLASS\r\n\r\nCLASS AXISPOS EXTENDS POSITION\r\nVAR PUBLIC\r\n  a1 : REAL\r\n  a2 : REAL\r\n  a3 : REAL\r\n  a4 : REAL\r\n  a5 : REAL\r\n  a6 : REAL\r\n  aux1 : REAL\r\n  aux2 : REAL\r\n  aux3 : REAL\r\nEND_VAR\r\nEND_CLASS\r\n\r\nCLASS CARTPOS EXTENDS POSITION\r\nVAR PUBLIC\r\n  x : REAL\r\n  y : REAL\r\n  z : REAL\r\n  a : REAL\r\n  b : REAL\r\n  c : REAL\r\n  aux1 : REAL\r\n  aux2 : REAL\r\n  aux3 : REAL\r\nEND_VAR\r\nEND_CLASS\r\n\r\nFUNCTION EXTERN DO PTP\r\nVAR_IN_OUT\r\n  Pos : POSITION\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN DO Lin\r\nVAR_IN_OUT\r\n  Pos : POSITION\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN DO CircIp\r\nVAR_IN_OUT\r\n  IpPos : POSITION\r\n  Pos : POSITION\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN Ovr\r\nVAR_INPUT\r\n  Value : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN DynOvr\r\nVAR_INPUT\r\n  Value : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN OvlVel\r\nVAR_INPUT\r\n  Value : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN OvlCart\r\nVAR_INPUT\r\n  Distance : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN ReadActualPos\r\nVAR_IN_OUT\r\n   Pos: POSITION\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nTYPE\r\n  DYNAMICTYPE : (dynPtp, dynCart, dynAxesCP)\r\nEND_TYPE\r\n\r\nFUNCTION EXTERN Vel\r\nVAR_INPUT\r\n  Mode : DYNAMICTYPE\r\n  Value : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN Jerk\r\nVAR_INPUT\r\n  Mode : DYNAMICTYPE\r\n  Value : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN Acc\r\nVAR_INPUT\r\n  Mode : DYNAMICTYPE\r\n  Accel : REAL\r\n  Decel : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SetPtpDynamics\r\nVAR_INPUT\r\n   Value : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN WaitTime\r\nVAR_INPUT\r\n  timeMS : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nCLASS REFSYS\r\nEND_CLASS\r\n\r\nCLASS WORLDRS EXTENDS REFSYS\r\nEND_CLASS\r\n\r\nCLASS CARTRS EXTENDS REFSYS\r\nVAR PUBLIC\r\n  baseRs : MAPTO REFSYS\r\nEND_VAR\r\nEND_CLASS\r\n\r\nCLASS REFSYSDATA EXTENDS CARTRS\r\nVAR PUBLIC\r\n  x : REAL\r\n  y : REAL\r\n  z : REAL\r\n  a : REAL\r\n  b : REAL\r\n  c : REAL\r\nEND_VAR\r\nEND_CLASS\r\n\r\nCLASS REFSYS3P EXTENDS CARTRS\r\nVAR PUBLIC\r\n  p0 : CARTPOS\r\n  px : CARTPOS\r\n  pxy : CARTPOS\r\nEND_VAR\r\nEND_CLASS\r\n\r\nCLASS REFSYS3PREF EXTENDS CARTRS\r\nVAR PUBLIC\r\n  p0 : MAPTO CARTPOS\r\n  px : MAPTO CARTPOS\r\n  pxy : MAPTO CARTPOS\r\nEND_VAR\r\nEND_CLASS\r\n\r\nCLASS FRAMEITF\r\nVAR PUBLIC\r\n  x : REAL\r\n  y : REAL\r\n  z : REAL\r\n  a : REAL\r\n  b : REAL\r\n  c : REAL\r\nEND_VAR\r\nEND_CLASS\r\n\r\n// Dynamic refsys\r\nCLASS REFSYSVAR EXTENDS CARTRS\r\nVAR PUBLIC\r\n  frame : MAPTO FRAMEITF\r\nEND_VAR\r\nEND_CLASS\r\n\r\n// Activate static refsys\r\nFUNCTION EXTERN SetRefSys\r\nVAR_IN_OUT\r\n  refSys : REFSYS {arginfo}\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\n// Same as SetRefSys\r\nFUNCTION EXTERN SetRefSys3P\r\nVAR_IN_OUT\r\n  refSys : REFSYS {arginfo}\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\n// Activate dynamic refsys\r\nFUNCTION EXTERN SetRefSysDyn\r\nVAR_IN_OUT\r\n  refSys : REFSYS {arginfo}\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SetRefSysWorld\r\nEND_FUNCTION\r\n\r\nTYPE\r\n  WRISTMODE : (WristNotSet, WristFlip, WristNoFlip)\r\nEND_TYPE\r\n\r\nTYPE\r\n  ELBOWMODE : (ElbowNotSet, ElbowLeft, ElbowRight)\r\nEND_TYPE\r\n\r\nTYPE\r\n  SHOULDERMODE : (ShoulderNotSet, ShoulderLeft, ShoulderRight)\r\nEND_TYPE\r\n\r\nFUNCTION EXTERN SetRobotMode\r\nVAR_INPUT\r\n  wrist : WRISTMODE\r\n  elbow : ELBOWMODE\r\n  shoulder : SHOULDERMODE\r\nEND_VAR\r\nEND_FUNCTION\r\n \r\nFUNCTION EXTERN GetRobotMode\r\nVAR_OUTPUT\r\n  wrist : WRISTMODE\r\n  elbow : ELBOWMODE\r\n  shoulder : SHOULDERMODE\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nTYPE\r\n  AXIS : (A1, A2, A3, A4, A5, A6, Aux1, Aux2, Aux3)\r\nEND_TYPE\r\n\r\nCLASS REFDATA\r\nVAR PUBLIC\r\n  homingMethod : DINT\r\n  offset : REAL\r\n  velSwitch : REAL\r\n  velZero : REAL\r\n  acc : REAL\r\n  saveOffsetToEncoder : BOOL\r\nEND_VAR\r\nEND_CLASS\r\n\r\nFUNCTION EXTERN RefAxis\r\nVAR_INPUT\r\n  axis : AXIS\r\n  refData : REFDATA\r\n  timeout : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN RefAxisAsync\r\nVAR_INPUT\r\n  axis : AXIS\r\n  refData : REFDATA\r\n  timeout : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN WaitRefFinished : BOOL\r\nEND_FUNCTION \r\n\r\nFUNCTION EXTERN IsAxisReferenced : BOOL\r\nVAR_INPUT\r\n  axis : AXIS\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SetInfo\r\nVAR_INPUT\r\n  Text : STRING\r\n  Param1 : STRING\r\n  Param2 : STRING\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SetWarning\r\nVAR_INPUT\r\n  Text : STRING\r\n  Param1 : STRING\r\n  Param2 : STRING\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SetError\r\nVAR_INPUT\r\n  Text : STRING\r\n  Param1 : STRING\r\n  Param2 : STRING\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN StopMove\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN StopProgram\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN IsSubprogram : BOOL\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN GetDynamicLimits\r\nVAR_INPUT\r\n  Mode : DYNAMICTYPE\r\nEND_VAR\r\nVAR_OUTPUT\r\n  Vel : REAL\r\n  Accel : REAL\r\n  Decel : REAL\r\n  Jerk : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN GetDefDynamicLimits\r\nVAR_INPUT\r\n  Mode : DYNAMICTYPE\r\nEND_VAR\r\nVAR_OUTPUT\r\n  Vel : REAL\r\n  Accel : REAL\r\n  Decel : REAL\r\n  Jerk : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SetDynamicLimitsToDef\r\nVAR_INPUT\r\n  Mode : DYNAMICTYPE\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SetDynamicValuesToDef\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN DO WaitOnPath\r\nVAR_INPUT\r\n  timeMS : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nCLASS TCPTOOLSTATIC\r\nEND_CLASS\r\n\r\nCLASS TCPTOOL EXTENDS TCPTOOLSTATIC\r\nVAR PUBLIC\r\n  x : REAL\r\n  y : REAL\r\n  z : REAL\r\n  a : REAL\r\n  b : REAL\r\n  c : REAL\r\nEND_VAR\r\nEND_CLASS\r\n\r\nFUNCTION EXTERN Tool\r\nVAR_IN_OUT\r\n  ToolData : TCPTOOLSTATIC {arginfo}\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN IsInSync : BOOL\r\nEND_FUNCTION\r\n\r\nTYPE\r\n  BLENDINGMODE : (BlendingHigh, BlendingLow, BlendingPrevious, BlendingNext)\r\nEND_TYPE\r\n\r\nFUNCTION EXTERN SetBlendingMode\r\nVAR_INPUT\r\n  mode : BLENDINGMODE\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nCLASS CONVITF\r\nEND_CLASS\r\n\r\nCLASS TRACKOBJECTITF\r\nEND_CLASS\r\n\r\nCLASS TRACKOBJECT EXTENDS CARTRS\r\nVAR PUBLIC\r\n  id : DINT\r\n  userID : DINT\r\n  attribute : DINT\r\n  obj_ref : MAPTO TRACKOBJECTITF\r\n  conv_ref : MAPTO CONVITF\r\nEND_VAR\r\n\r\nMETHOD EXTERN {arginfo} SetRefSys\r\nEND_METHOD\r\n\r\nMETHOD EXTERN HasLeftArea : BOOL\r\nEND_METHOD\r\nEND_CLASS\r\n\r\nTYPE\r\n  WAITRESULT : (waitSuccess, waitAborted, waitError, waitRestrictedArea, waitLeftArea, waitTimeout)\r\nEND_TYPE\r\n\r\nCLASS CONVEYOR\r\nVAR PUBLIC\r\n  conv_ref : MAPTO CONVITF\r\n  ref_sys : MAPTO REFSYS\r\n  minWorkArea : REAL\r\n  maxAcceptArea : REAL\r\n  maxWorkArea : REAL\r\nEND_VAR\r\n\r\nMETHOD EXTERN Begin\r\nEND_METHOD\r\n\r\nMETHOD EXTERN End\r\nEND_METHOD\r\n\r\nMETHOD EXTERN Done : BOOL\r\nVAR_IN_OUT\r\n  object : TRACKOBJECT {arginfo}\r\nEND_VAR\r\nVAR_INPUT\r\n  state : BOOL\r\nEND_VAR\r\nEND_METHOD\r\n\r\nMETHOD EXTERN Done_1 : BOOL\r\nVAR_IN_OUT\r\n  object : TRACKOBJECT {arginfo}\r\nEND_VAR\r\nVAR_INPUT\r\n  state : BOOL\r\n  attribute : DINT\r\nEND_VAR\r\nEND_METHOD\r\n\r\nMETHOD EXTERN WaitObject : WAITRESULT\r\nVAR_IN_OUT\r\n  object : TRACKOBJECT {arginfo}\r\nEND_VAR\r\nVAR_INPUT\r\n  attribute : DINT\r\n  timeMS : DINT\r\nEND_VAR\r\nEND_METHOD\r\n\r\nMETHOD EXTERN GetObject : WAITRESULT\r\nVAR_IN_OUT\r\n  object : TRACKOBJECT {arginfo}\r\nEND_VAR\r\nVAR_INPUT\r\n  attribute : DINT\r\n  timeMS : DINT\r\nEND_VAR\r\nEND_METHOD\r\n\r\nMETHOD EXTERN WaitReachable : WAITRESULT\r\nVAR_IN_OUT\r\n  object : TRACKOBJECT\r\nEND_VAR\r\nVAR_INPUT\r\n  timeMS : DINT\r\nEND_VAR\r\nEND_METHOD\r\n\r\nMETHOD EXTERN ReturnObject : BOOL\r\nVAR_IN_OUT\r\n  object : TRACKOBJECT\r\nEND_VAR\r\nEND_METHOD\r\n\r\nMETHOD EXTERN ReturnObject_1 : BOOL\r\nVAR_IN_OUT\r\n  object : TRACKOBJECT\r\nEND_VAR\r\nVAR_INPUT\r\n  attribute : DINT\r\nEND_VAR\r\nEND_METHOD\r\nEND_CLASS\r\n\r\nVAR_GLOBAL EXTERN\r\n  world : WORLDRS\r\n  flange : TCPTOOLSTATIC\r\n  frameInterface : ARRAY[8] OF FRAMEITF\r\nEND_VAR\r\n \r\nCLASS PALLET\r\nVAR PUBLIC\r\n  ref_sys : MAPTO REFSYS\r\n  actParts : DINT\r\n  p0 : CARTPOS\r\n  partsX : DINT\r\n  partsY : DINT\r\n  partsZ : DINT\r\n  distanceX : REAL\r\n  distanceY : REAL\r\n  distanceZ : REAL\r\nEND_VAR\r\n\r\nMETHOD EXTERN {arginfo} SetRefSys\r\nEND_METHOD\r\n\r\nMETHOD EXTERN IsEmpty : BOOL\r\nEND_METHOD\r\n\r\nMETHOD EXTERN IsFull : BOOL\r\nEND_METHOD\r\n\r\nMETHOD EXTERN GetMax : DINT\r\nEND_METHOD\r\n\r\nMETHOD EXTERN Reset\r\nVAR_INPUT\r\n  newCount : DINT\r\nEND_VAR\r\nEND_METHOD\r\n\r\nMETHOD EXTERN GetNextTargetPos : BOOL\r\nVAR_IN_OUT\r\n  pos : CARTPOS\r\nEND_VAR\r\nEND_METHOD\r\n\r\nMETHOD EXTERN GetPrevTargetPos : BOOL\r\nVAR_IN_OUT\r\n  pos : CARTPOS\r\nEND_VAR\r\nEND_METHOD\r\nEND_CLASS\r\n";
        /// <summary>
        /// Declaration text appended to every non-null list, whether the sources came from the
        /// library or from the default; it declares math functions on REAL and shift, rotate and
        /// bit functions on DINT.
        /// </summary>
        internal static readonly string API_SOURCE_EXTENSION_STRING = "FUNCTION EXTERN SIN : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN COS : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN TAN : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN LN : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN ABS : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SQRT : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN EXP : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN ASIN : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN ACOS : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN ATAN : REAL\r\nVAR_INPUT\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN ATAN2 : REAL\r\nVAR_INPUT\r\n y : REAL\r\n x : REAL\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SHR : DINT\r\nVAR_INPUT\r\n x : DINT\r\n n : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SHL : DINT\r\nVAR_INPUT\r\n x : DINT\r\n n : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN ROR : DINT\r\nVAR_INPUT\r\n x : DINT\r\n n : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN ROL : DINT\r\nVAR_INPUT\r\n x : DINT\r\n n : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN CheckBit : BOOL\r\nVAR_INPUT\r\n x : DINT\r\n n : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN SetBit : DINT\r\nVAR_INPUT\r\n x : DINT\r\n n : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n\r\nFUNCTION EXTERN ResetBit : DINT\r\nVAR_INPUT\r\n x : DINT\r\n n : DINT\r\nEND_VAR\r\nEND_FUNCTION\r\n";
        /// <summary>
        /// GetApiSources matches entries by api_filename, so if either of these names equalled
        /// FTLGlobalVarList.DefaultName or FTLTypesObject.DefaultName, the matching project entry
        /// would not be added.
        /// </summary>
        public static readonly string API_FILENAME = "ftl.api";
        public static readonly string API_FILENAME_EXTENSION = "ftl_extension.api";
        public static readonly string API_FILENAME_DYNAMIC = "ftl_dynamic.api";
        public static readonly string LIB_PATH_ZALLEVIA = "zallevia";
        public static readonly string LIB_PATH_ZALLEVIA_ROBOTICS_3_API = "API_";
        /// <summary>
        /// Prebuilt entries that pair the file names with the built-in texts; both are flagged as
        /// allowing VAR_GLOBAL declarations.
        /// </summary>
        private static api API_SOURCE_DEFAULT = new api() { api_filename = API_FILENAME, api_source = API_SOURCE_DEFAULT_STRING, has_var_global_allowed = true };
        private static api API_SOURCE_EXTENSION = new api() { api_filename = API_FILENAME_EXTENSION, api_source = API_SOURCE_EXTENSION_STRING, has_var_global_allowed = true };
        /// <summary>
        /// Read from the resources once, when the type is initialized.
        /// </summary>
        public static readonly string FTLTYPES_FOLDER_NAME = Resources.Resources.FTLTypesFolderName;
        /// <summary>
        /// Returns null when the active application object cannot be read. Otherwise the list holds
        /// the library sources or the default, then the extension, then the global variable list
        /// and types entries when they are missing. Pass false for showErrorMessage to suppress the
        /// information message about the fallback.
        /// </summary>
        public static List<api> GetApiSources(bool showErrorMessage = true)
        {
            // Starts at zero and is passed by reference, so the object lookup and the later text
            // queries use whatever value the call leaves in it.
            var projectHandle = 0;
            Guid applicationGuid = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);
            // Through the null-conditional chain, a missing object manager, a missing entry or a
            // null Object all end here with null rather than an exception, so callers must check
            // the result for null.
            if (APEnvironment.ObjectMgr?.GetObjectToRead(projectHandle, applicationGuid)?.Object == null)
            {
                return null;
            }

            var apiList = GetReloadedApiSourceFromLib();

            // When the library produced no sources, the default declarations take their place so
            // the core types and functions are still declared.
            if (apiList?.Count == 0)
            {
                apiList.Add(API_SOURCE_DEFAULT);

                // The user is told about the fallback only when this was requested and a compile
                // context exists for the active application.
                if (showErrorMessage && HasCompileContext())
                {
                    SystemInstances.Engine.MessageService.Information(Resources.Resources.Error_CouldNotLoadApiFile_Message);
                }
            }

            // Added after the library or default entries, so a non-null list never holds the
            // extension alone.
            apiList.Add(API_SOURCE_EXTENSION);

            // Both entries below depend on project queries, and any exception from them is
            // swallowed. The list is then returned with whatever was added before the exception;
            // for example, if the global variable list query throws, the types entry is missing.
            try
            {
                // Skipped when a source with that file name already exists, so no second entry of
                // that name is added here; a null text from the validator becomes an empty source.
                if (!apiList.Any(a => a.api_filename == FTLGlobalVarList.DefaultName))
                {
                    // If the object 'FTLGlobalVarList' doesn't exist => add default object.
                    apiList.Add(new api()
                    {
                        api_filename = FTLGlobalVarList.DefaultName,
                        api_source = FTLValidator.GetFtlGvlApiString(projectHandle, applicationGuid) ?? "",
                        has_var_global_allowed = true
                    });
                }

                // Same rule for the types object, but this entry is flagged as not allowing
                // VAR_GLOBAL.
                if (!apiList.Any(a => a.api_filename == FTLTypesObject.DefaultName))
                {
                    // If the object 'FTLTypesObject' doesn't exist => add default object.
                    apiList.Add(new api()
                    {
                        api_filename = FTLTypesObject.DefaultName,
                        api_source = CoDeSysHelper.GetFtlTypesText(projectHandle, applicationGuid) ?? "",
                        has_var_global_allowed = false
                    });
                }
            }
            catch (Exception)
            {
            }

            return apiList;
        }

        /// <summary>
        /// True only when the language model returns an ICompileContext21 for the active
        /// application; any exception from that lookup gives false.
        /// </summary>
        public static bool HasCompileContext()
        {
            // Unlike GetApiSources, this starts from the primary project's handle before resolving
            // the active application.
            var projectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            Guid guid = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);

            try
            {
                return (SystemInstances.LanguageModelMgr.GetCompileContext(guid) is ICompileContext21);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
