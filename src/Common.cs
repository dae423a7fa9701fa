namespace Zallevia.Robotics
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Common collection of constans with the common prefix ST_ for the ST (<c>Structured Text</c>) based IEC61131-3-Code.
    /// </summary>
    internal static class Common
    {
#pragma warning disable SA1401 // Fields must be private
        /// <summary>
        /// Determines how a time expression has to look like. Note: Probably, the regex is not complete.
        /// </summary>
        public static string CODESYS_TIME_REGEX = @"^T#([0-9]*d)?([0-9]*h)?([0-9]*m)?([0-9]*s)?([0-9]*ms)?$";

        /// <summary>
        /// Determines the tolerance when comparing numerical values.
        /// </summary>
        public static double DOUBLE_TOLERANCE = 1e-12;

        /// <summary>
        /// Global unique id of the Zallevia POU namespace.
        /// </summary>
        public static readonly Guid GUID_POU_NAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");

        /// <summary>
        /// Hard coded GUID for the creation of an axis object during axis adding.
        /// </summary>
        public static readonly Guid AXIS_OBJECT_LM_CREATION_GUID = new Guid("{C28F33B2-FFFC-4069-9796-1F1F6CF5A7D6}");

        /// <summary>
        /// Hard coded GUID for the creation of an control object during axis adding.
        /// </summary>
        public static readonly Guid CONTROL_CREATION_GUID = new Guid("{19F2F5CA-2F83-43D9-AF53-39573EACB5BE}");

        /// <summary>
        /// Hard coded GUID for the "Create Planning Task"-command.
        /// </summary>
        public static readonly Guid CREATE_PLANNING_TASK_COMMAND_GUID = new Guid("{775BC19D-226E-484B-BD53-C330620B085B}");

        /// <summary>
        /// Hard coded GUID for the "Save Project"-command.
        /// </summary>
        public static readonly Guid SAVE_PROJECT_COMMAND_GUID = new Guid("{6D0D9CC5-67A2-46fd-9D29-FDFA326321E5}");

        /// <summary>
        /// Init slot for the robot object.
        /// </summary>
        public static readonly string ATTRIBUTE_GLOBAL_INIT_SLOT_ROBOT_OBJECT = "100000";

        /// <summary>
        /// Init slot for the conveyor object.
        /// </summary>
        public static readonly string ATTRIBUTE_GLOBAL_INIT_SLOT_CONVEYOR_OBJECT = "95000";

        /// <summary>
        /// Init slot for the FTL types object.
        /// </summary>
        public static readonly string ATTRIBUTE_GLOBAL_INIT_SLOT_FTL_TYPES_OBJECT = "90000";

        /// <summary>
        /// Init slot for the single axis object.
        /// </summary>
        public static readonly string ATTRIBUTE_GLOBAL_INIT_SLOT_SINGLE_AXIS_OBJECT = "85000";

        /// <summary>
        /// Init slot for the FTL global varlist object.
        /// </summary>
        public static readonly string ATTRIBUTE_GLOBAL_INIT_SLOT_FTL_GLOBAL_VARLIST_OBJECT = "80000";

        /// <summary>
        /// Create new Undo Guid
        /// </summary>
        public static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");

        /// <summary>
        /// Create new Undo Guid
        /// </summary>
        public static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");

        /// <summary>
        /// Create new Undo Guid
        /// </summary>
        public static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");

        /// <summary>
        /// Create new Undo Guid
        /// </summary>
        public static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");

        /// <summary>
        /// Create new Undo Guid
        /// </summary>
        public static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");

        /// <summary>
        /// Create new Undo Guid
        /// </summary>
        public static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");

        /// <summary>
        /// Create new Undo Guid
        /// </summary>
        public static readonly Guid GUID_EDITSELECTALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");

        // Identifiers
        public static readonly int MAX_IDENTIFIER_LENGTH = 32;

        /// <summary>
        /// Determines how a FTL variable or program identifier has to look like.
        /// </summary>
        public static readonly string FTL_IDENTIFIER_REGEX = @"^[a-z0-9A-Z](_?[a-z0-9A-Z])*$";

        /// <summary>
        /// Identifier of the tripod type robot object.
        /// </summary>
        public static string ZALLEVIA_IDENTIFIER_TRIPOD = "ZALLEVIA_ROBOTICS_TRAFO.Kin_EXPT";

        /// <summary>
        /// Identifier of the H-Portal type robot object.
        /// </summary>
        public static string ZALLEVIA_IDENTIFIER_H_PORTAL = "ZALLEVIA_ROBOTICS_TRAFO.Kin_EXCH";

        /// <summary>
        /// Identifier of the Hz portal type robot object.
        /// </summary>
        public static string ZALLEVIA_IDENTIFIER_HZ_PORTAL = "ZALLEVIA_ROBOTICS_TRAFO.Kin_EXCH_Z";

        /// <summary>
        /// Identifier of the T-Portal type robot object.
        /// </summary>
        public static string ZALLEVIA_IDENTIFIER_T_PORTAL = "ZALLEVIA_ROBOTICS_TRAFO.Kin_EXCT";

        /// <summary>
        /// Constant sub-string for every Zallevia XXX (where xxx is variable)kinematic.
        /// </summary>
        public static string ZALLEVIA_IDENTIFIER = "ZALLEVIA_";

        /// <summary>
        /// Short kinematic function block names. They are separate from the fully qualified
        /// ZALLEVIA_IDENTIFIER_* values that IsDefaultRepositioningModeLinear compares against.
        /// </summary>
        public static string ZALLEVIA_FB_EXCH = "EXCH";
        public static string ZALLEVIA_FB_EXCM = "EXCM";
        public static string ZALLEVIA_FB_EXCT = "EXCT";
        public static string ZALLEVIA_FB_YXCF = "YXCF";
        public static string ZALLEVIA_FB_YXCL = "YXCL";

        /// <summary>
        /// The name of the permanent TCP (tool coordinate system) offset variable in X direction.
        /// </summary>
        public static readonly string TOOL_OFFSET_D_TOOL_X = "dToolX";

        /// <summary>
        /// The name of the permanent TCP (tool coordinate system) offset variable in Y direction.
        /// </summary>
        public static readonly string TOOL_OFFSET_D_TOOL_Y = "dToolY";

        /// <summary>
        /// The name of the permanent TCP (tool coordinate system) offset variable in Z direction.
        /// </summary>
        public static readonly string TOOL_OFFSET_D_TOOL_Z = "dToolZ";

        /// <summary>
        /// The name of the permanent TCP (tool coordinate system) offset variable for rotation (<c>C</c> axis).
        /// </summary>
        public static readonly string TOOL_OFFSET_D_OFFSET_C = "dOffsetC";

        /// <summary>
        /// The name of the permanent length of the extensions variable.
        /// </summary>
        public static readonly string TOOL_OFFSET_D_TOOL_LENGTH = "dToolLength";

        /// <summary>
        /// The name of the TCP (tool coordinate system) mass flow offset variable in X direction.
        /// </summary>
        public static readonly string TOOL_OFFSET_D_TOOL_OFFSET_X = "dToolOffsetX";

        /// <summary>
        /// The name of the TCP (tool coordinate system) mass flow offset variable in Y direction.
        /// </summary>
        public static readonly string TOOL_OFFSET_D_TOOL_OFFSET_Y = "dToolOffsetY";

        /// <summary>
        /// The name of the TCP (tool coordinate system) mass flow offset variable in Z direction.
        /// </summary>
        public static readonly string TOOL_OFFSET_D_TOOL_OFFSET_Z = "dToolOffsetZ";

        /// <summary>
        /// List of all FTL valid datatypes.
        /// </summary>
        public static readonly List<string> FTL_VALID_DATATYPES = new List<string>()
        {
            "BOOL",
            "REAL",
            "DINT",
            "STRING(255)",
            "FTL_STRING",
            "CARTPOS",
            "AXISPOS",
            "FRAMEITF",
            "DYNAMICTYPE",
            "WRISTMODE",
            "ELBOWMODE",
            "SHOULDERMODE",
        };

        // Default 3S group and user defines
        public static string VISU_DEFAULT_GROUP_ADMIN_NAME = "Admin";
        public static string VISU_DEFAULT_GROUP_OPERATOR_NAME = "Operator";
        public static string VISU_DEFAULT_GROUP_SERVICE_NAME = "Service";
        public static string VISU_DEFAULT_GROUP_NONE_NAME = "None";
        public static string VISU_DEFAULT_USER_ADMIN_NAME = "Admin";
        public static string VISU_DEFAULT_USER_ADMIN_FULLNAME = "Admin";
        public static string VISU_DEFAULT_USER_ADMIN_PWD = "Admin";
        public static string VISU_DEFAULT_USER_OPERATOR_NAME = "Operator";
        public static string VISU_DEFAULT_USER_OPERATOR_FULLNAME = "Operator";
        public static string VISU_DEFAULT_USER_OPERATOR_PWD = "Operator";
        public static string VISU_DEFAULT_USER_SERVICE_NAME = "Service";
        public static string VISU_DEFAULT_USER_SERVICE_FULLNAME = "Service";
        public static string VISU_DEFAULT_USER_SERVICE_PWD = "Service";
        public static int MAX_PROJECTS = 32;
        public static int MAX_PROGRAMS = 64;

        /// <summary>
        /// This is the text for the FTL menu item in the solution explorer.
        /// </summary>
        public static string FTL_MENU_ITEM_TEXT = "FTL";

        /// <summary>
        /// This is the catergory for the validation message of FTL programs.
        /// </summary>
        public static string FTL_VALIDATION_MESSAGE_CATEGORY = "FTL";

        // Hard coded GUID for the sync dialog
        public static readonly Guid GUID_SYNC_DIALOG_COMMAND = new Guid("{3F56E40F-A32E-493A-BC9E-E71250EA2CC7}");
        public static readonly Guid GUID_FTL_VALIDATION_COMMAND = new Guid("{703E819C-2089-4A97-9E86-C438BC93DBD8}");

        // # of tool axes (including korr_tool) to hard coded tool kinematics name
        public static readonly Dictionary<uint, string> ROBOT_OBJECT_MAP_MAX_HAND_AXIS_COUNT_TO_TOOL_KINEMATICS_NAME =
            new Dictionary<uint, string>
            {
                { 0, "Kin_Tool" },
                { 1, "Kin_CAxis_Tool" },
                { 2, "Kin_Wrist2" },
                { 3, "Kin_Wrist3" },
            };

        public static readonly string EULER_WRIST_DESCRIPTION_ATTRIBUTE = "DOCU__COMMENT";

        public static readonly Version ZALLEVIA_ROBOTIC_3_LIB_3_5_16_0_VERSION = new Version("3.5.16.0");

        // Icons
        public static Icon FTL_COMMAND_ICON = Zallevia.Robotics.Resources.Resources.ftl_command;
        public static Icon FTL_ENUM_ICON = Zallevia.Robotics.Resources.Resources.ftl_enum;
        public static Icon FTL_KEYWORD_ICON = Zallevia.Robotics.Resources.Resources.ftl_keyword;
        public static Icon FTL_VARIABLE_ICON = Zallevia.Robotics.Resources.Resources.ftl_variables;
        public static Icon FTL_GVL_ICON = Zallevia.Robotics.Resources.Resources.ftl_gvl;
        public static Icon FTL_TYPES_ICON = Zallevia.Robotics.Resources.Resources.ftl_types;

        // Text in DropDown Lists
        public static string FTL_COMMAND_TEXT = "FTL Command";
        public static string FTL_ENUM_TEXT = "FTL Enum";
        public static string FTL_GVL_TEXT = "Global FTL Variable";
        public static string FTL_KEYWORD_TEXT = "FTL Keyword";
        public static string FTL_TYPES_TEXT = "FTL Type";
        public static string FTL_VARIABLE_TEXT = "FTL Variable";
        public static string BUILTIN_TYPE_TEXT = "Builtin Type";
        public static string KNOWN_TYPE_TEXT = "Known Type";

        // GUIDs and defaults
        public static readonly Guid GUID_TASKCONFIGOBJECT = new Guid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}");
        public static readonly Guid TASK_OBJECT_FACTORY_GUID = new Guid("{EBBE0F73-C9FF-42e3-9DF9-113EF094F267}");
        public static readonly Guid TASK_OBJECT_GUID = new Guid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}");

        // EtherCAT defaults
        public static string ETHERCAT_TASK_INTERVAL = "t#8ms";
        public static string ETHERCAT_TASK_INTERVALUNIT = "ms";
        public static _3S.CoDeSys.TaskConfig.KindOfTask ETHERCAT_TASK_KINDOF = _3S.CoDeSys.TaskConfig.KindOfTask.Cyclic;
        public static bool ETHERCAT_TASK_WATCHDOG_ENABLED = true;
        public static string ETHERCAT_TASK_WATCHDOG_TIME = "t#8ms";
        public static string ETHERCAT_TASK_WATCHDOG_TIMEUNIT = "ms";
        public static string ETHERCAT_TASK_WATCHDOG_SENSITIVITY = "2";
        public static string ETHERCAT_TASK_PRIORITY = "0";

        // Zallevia MainTask defaults
        public static string MAIN_TASK_NAME = "MainTask";
        public static string MAIN_TASK_INTERVAL = "t#8ms";
        public static string MAIN_TASK_INTERVALUNIT = "ms";
        public static _3S.CoDeSys.TaskConfig.KindOfTask MAIN_TASK_KINDOF = _3S.CoDeSys.TaskConfig.KindOfTask.Cyclic;
        public static bool MAIN_TASK_WATCHDOG_ENABLED = true;
        public static string MAIN_TASK_WATCHDOG_TIME = "8";
        public static string MAIN_TASK_WATCHDOG_TIMEUNIT = "ms";
        public static string MAIN_TASK_WATCHDOG_SENSITIVITY = "2";
        public static string MAIN_TASK_PRIORITY = "0";
        /// <summary>
        /// -1 leaves the task without a fixed core.
        /// </summary>
        public static int MAIN_TASK_CORE = -1;
        public static bool MAIN_TASK_IMPLICIT = false;
        public static bool MAIN_TASK_WITHIN_SPS_TIME_SLICING = true;

        // Script task defaults
        public static readonly string SCRIPT_TASK_OBJECT_INTERVAL = "t#2ms";
        public static readonly _3S.CoDeSys.TaskConfig.KindOfTask SCRIPT_TASK_OBJECT_KINDOF = _3S.CoDeSys.TaskConfig.KindOfTask.Event;
        public static readonly string SCRIPT_TASK_OBJECT_PRIORITY = "20";

        // Visu task defaults
        public static string VISU_TASK_INTERVAL = "t#100ms";
        public static string VISU_TASK_INTERVALUNIT = "ms";
        public static _3S.CoDeSys.TaskConfig.KindOfTask VISU_TASK_KINDOF = _3S.CoDeSys.TaskConfig.KindOfTask.Cyclic;
        public static bool VISU_TASK_WATCHDOG_ENABLED = false;
        public static string VISU_TASK_WATCHDOG_TIME = "8";
        public static string VISU_TASK_WATCHDOG_TIMEUNIT = "ms";
        public static string VISU_TASK_WATCHDOG_SENSITIVITY = "1";
        public static string VISU_TASK_PRIORITY = "31";
        public static bool VISU_TASK_IMPLICIT = false;
        public static bool VISU_TASK_WITHIN_SPS_TIME_SLICING = true;
        public static int VISU_TASK_CORE = -1;

        // RecipesExample defaults
        public static double TRANSLATE_X_DEFAULT = 0.0;
        public static double TRANSLATE_Y_DEFAULT = 0.0;
        public static double TRANSLATE_Z_DEFAULT = 0.0;
        public static double ROTATE_Z_DEFAULT = 0.0;
        public static double ROTATE_Y_DEFAULT = 0.0;
        public static double ROTATE_Z_STROKE_DEFAULT = 0.0;

        // Default value for the CP limit.
        public static double LIMIT_SPEED_DEFAULT = 50.0;

        // Kinematic defaults
        public static double MOVEMENT_MAX_SPEED_DEFAULT = 100.0;
        public static double MOVEMENT_MAX_SPEED_PTP_DEFAULT = 10;
        public static double MOVEMENT_MAX_ACCELERATION_DEFAULT = 10000.0;
        public static double MOVEMENT_MAX_ACCELERATION_PTP_DEFAULT = 10;
        public static double MOVEMENT_MAX_JERK_DEFAULT = 1e+06;
        public static double MOVEMENT_MAX_JERK_PTP_DEFAULT = 10;

        // Kinematic defaults
        public static double REPOSITIONING_MAX_SPEED_DEFAULT = 100.0;
        public static double REPOSITIONING_MAX_SPEED_PTP_DEFAULT = 10;
        public static double REPOSITIONING_MAX_ACCELERATION_DEFAULT = 10000.0;
        public static double REPOSITIONING_MAX_ACCELERATION_PTP_DEFAULT = 10;
        public static double REPOSITIONING_MAX_JERK_DEFAULT = 1e+06;
        public static double REPOSITIONING_MAX_JERK_PTP_DEFAULT = 10;

        // Axis Group defaults
        public static double JOGGING_MAX_SPEED_DEFAULT = 100.0;
        public static double JOGGING_MAX_SPEED_PTP_DEFAULT = 50;
        public static double JOGGING_MAX_ACCELERATION_DEFAULT = 1000.0;
        public static double JOGGING_MAX_ACCELERATION_PTP_DEFAULT = 50;
        public static double JOGGING_MAX_JERK_DEFAULT = 10000.0;
        public static double JOGGING_MAX_JERK_PTP_DEFAULT = 50;

        // (Emergency-Stop) Factor deceleration for SW limit overrun (0 .. 100%)
        public static int EMERGENCY_STOP_FACTOR_DEFAULT = 70;

        // Max axis speed for modes 'Teach-in' and 'Jogging'
        public static double REDUCED_AXISSPEED_DEFAULT = 50;

        // Determines a double number separator and group separator.
        private static readonly NumberFormatInfo _numberFormatInfo;
#pragma warning restore SA1401 // Fields must be private

#pragma warning disable SA1201 // Elements must appear in the correct order
        /// <summary>
        /// The member names match the private string constants in EnumExtension. Renaming a member
        /// breaks the string-based converters there.
        /// </summary>
        public enum RepositionModeType
        {
            None,
            PTP,
            Linear,
        }

        /// <summary>
        /// The member names match EnumExtension.AXIS and GREAT_CIRCLE, which the string converters
        /// compare against.
        /// </summary>
        public enum OrientationModeType
        {
            Axis,
            GreatCircle,
        }
#pragma warning restore SA1201 // Elements must appear in the correct order

        /// <summary>
        /// Type of the error message, e.g. warning or information.
        /// </summary>
        public enum ErrorMessageType
        {
            /// <summary>
            /// The explicit values keep the numbering stable if members are reordered.
            /// </summary>
            Information = 0,
            Warning = 1,
        }

        /// <summary>
        /// Static constructor to initialize static fields.
        /// </summary>
        static Common()
        {
            // Determines the behavior (i.e. double number group and decimal separator) of the toString () method.
            // because on german e.g. "." group separator like "1.000" would be set.
            Common._numberFormatInfo = new CultureInfo(CultureInfo.CurrentCulture.Name, false).NumberFormat;
            // Only the decimal separator is forced. With a German culture, 1.5 formats as "1.5"
            // instead of "1,5". Group separators still follow the culture, but they appear only
            // with format specifiers such as "N".
            Common._numberFormatInfo.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Determines whether or not the axis kinematics is the tripod or one of the gantry types.
        /// </summary>
        /// <param name="mainKinematicFBName">The fb name of the axis kinematics.</param>
        /// <returns>True, if the fb name is the tripod or one of the gantry kinematics, else false.</returns>
        public static bool IsDefaultRepositioningModeLinear(string mainKinematicFBName)
        {
            // Exact, case-sensitive match on the fully qualified names. A null argument throws
            // NullReferenceException instead of returning false.
            return mainKinematicFBName.Equals(Common.ZALLEVIA_IDENTIFIER_TRIPOD) ||
                   mainKinematicFBName.Equals(Common.ZALLEVIA_IDENTIFIER_H_PORTAL) ||
                   mainKinematicFBName.Equals(Common.ZALLEVIA_IDENTIFIER_HZ_PORTAL) ||
                   mainKinematicFBName.Equals(Common.ZALLEVIA_IDENTIFIER_T_PORTAL);
        }

        /// <summary>
        /// Determines whether or not <c>name</c> is a valid name for creating objects in CoDeSys.
        /// </summary>
        /// <param name="name">Name to check.</param>
        /// <param name="reason">If <c>false</c> is returned, <c>reason</c> contains a description why the name is invalid, else <c>String.Empty</c>.</param>
        /// <returns><c>True</c>, if the name can be used for creating a new objects in CoDeSys, else <c>false</c>.</returns>
        public static bool IsValidName(string name, out string reason)
        {
            // The checks run in order so the first failing rule supplies the reason. Callers must
            // not rely on seeing more than one reason.
            reason = string.Empty;
            if (string.IsNullOrEmpty(name))
            {
                reason = Resources.Resources.Exception_StringIsNullOrEmpty_Message;
                return false;
            }
            else if (name.Length > Common.MAX_IDENTIFIER_LENGTH)
            {
                reason = Resources.Resources.Exception_StringIsTooLong;
                return false;
            }
            else if (name.StartsWith("_"))
            {
                reason = Resources.Resources.Exception_StringStartsWithUnderscore;
                return false;
            }

            // Each run of whitespace becomes one underscore before the identifier check, so "ab
            // cd" passes. "ab _cd" becomes "ab__cd" and fails on the double underscore. The length
            // check above sees the name before this shortening.
            name = Regex.Replace(name, @"\s+", "_");

            // The caller's string is not changed. Only the validated copy has the underscores.
            return Common.IsValidFTLIdentifier(name, out reason);
        }

        /// <summary>
        /// Determines whether or not <c>name</c> is a valid FTL identifier for global variables, FTL POUs, etc.
        /// </summary>
        /// <param name="name">Name to check.</param>
        /// <param name="reason">If <c>false</c> is returned, <c>reason</c> contains a description why the name is invalid, else <c>String.Empty</c>.</param>
        /// <returns><c>True</c>, if the name can be used for creating a new FTL identifiers, else <c>false</c>.</returns>
        public static bool IsValidFTLIdentifier(string name, out string reason)
        {
            reason = string.Empty;
            if (string.IsNullOrEmpty(name))
            {
                reason = Resources.Resources.Exception_StringIsNullOrEmpty_Message;
                return false;
            }
            else if (name.Length > Common.MAX_IDENTIFIER_LENGTH)
            {
                reason = Resources.Resources.Exception_StringIsTooLong;
                return false;
            }
            else if (char.IsDigit(name.ElementAt(0)))
            {
                reason = Resources.Resources.Exception_StringStartsWithNumber;
                return false;
            }
            else if (name.EndsWith("_"))
            {
                reason = Resources.Resources.Exception_StringEndsWithUnderscore;
                return false;
            }
            else if (name.Contains("__"))
            {
                reason = Resources.Resources.Exception_StringContainsTwoConcatUnderscores;
                return false;
            }
            else
            {
                // check the syntax, i.e. abc_def -> ok, ab_cd_ef -> ok, ab__cd -> no, _ab -> no, ab_ -> no
                bool match = Regex.IsMatch(name, FTL_IDENTIFIER_REGEX);
                if (!match)
                {
                    reason = Resources.Resources.Error_FTL_InvalidIdentifier;
                }

                return match;
            }
        }

        /// <summary>
        /// This methods formats a string with the desired values (as normal <see cref="string.Format(string, object[])"/>),
        /// but the regional settings are ignored!
        /// </summary>
        /// <param name="s">The format string.</param>
        /// <param name="values">The values.</param>
        /// <returns>The formatted string.</returns>
        public static string FormatPlcSTCodeIgnoreCulture(string s, params object[] values)
        {
            // Only affects numeric arguments. Strings and other values are passed through
            // unchanged.
            return string.Format(Common._numberFormatInfo, s, values);
        }

        /// <summary>
        /// Creates a string in XML enough for initializing a <see cref="_3S.CoDeSys.LanguageModelViewObject.LanguageModelList"/> object.
        ///
        /// For example:
        ///
        /// <![CDATA[
        ///          <language-model-list>
        ///            <language-model/>
        ///          </language-model-list>
        /// ]]>
        /// </summary>
        public static string CreateDefaultLanguageModelXmlString()
        {
            // No WriteStartDocument, so the result has no XML declaration. Example:
            // "<language-model-list><language-model /></language-model-list>".
            var stringWriter = new StringWriter();
            var xmlWriter = new System.Xml.XmlTextWriter(stringWriter);
            xmlWriter.WriteStartElement("language-model-list");
            xmlWriter.WriteStartElement("language-model");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            // Close flushes the writer. Reading stringWriter before this point can return
            // incomplete XML.
            xmlWriter.Close();

            return stringWriter.ToString();
        }

        /// <summary>
        /// Determines the next unique robot id.
        /// </summary>
        /// <returns>The next unique robot id.</returns>
        public static uint DetermineUniqueRobotId()
        {
            // With no engine or no open project, 1 is returned, the same id as for a project with
            // no robots.
            _3S.CoDeSys.Core.IProject primaryProject = APEnvironment.Engine?.Projects?.PrimaryProject;
            if (primaryProject == null)
            {
                return 1;
            }

            uint max = 0U;
            foreach (Zallevia.Robotics.IRobotObject robotObject in Zallevia.Robotics.Helper.CoDeSysHelper.AllObjects<IRobotObject>(primaryProject.Handle))
            {
                // Ids are not assumed to be contiguous. With robots 1 and 5, the next id is 6, and
                // gaps are never reused.
                max = Math.Max(max, robotObject.Id);
            }

            // Unchecked uint arithmetic, so a maximum of uint.MaxValue would wrap to 0.
            return max + 1;
        }

        /// <summary>
        /// Determines whether or not a project can accept a toplevel Object.
        /// </summary>
        /// <param name="projectHandle">Project handle.</param>
        /// <returns>True if the project can accept a toplevel object.</returns>
        public static bool AcceptsTopLevel(int projectHandle)
        {
            // Unknown handles and a missing engine both yield false.
            _3S.CoDeSys.Core.IProject project = APEnvironment.Engine?.Projects?.GetProjectByHandle(projectHandle);
            if (project == null)
            {
                return false;
            }

            // Only the path suffix is checked, ignoring case. "C:\x\My.LIBRARY" and
            // "C:\x\mylibrary" both count as libraries.
            return project.Path.EndsWith("library", StringComparison.OrdinalIgnoreCase);
        }
    }
}
