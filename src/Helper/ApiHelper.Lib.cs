using System;
using System.Collections.Generic;
using System.IO;
using CSharpWrapperZalleviaTeachLanguage;

namespace Zallevia.Robotics.Helper
{
    public static partial class ApiHelper
    {
        private const string ZALLEVIA_ROBOTICS_3_LIB_NAME = "Zallevia_Robotics_3";

        /// <summary>
        /// Reads ftl.api, ftl_extension.api and ftl_dynamic.api from the API folder of the installed
        /// Zallevia_Robotics_3 library in the library repository. Missing files are left out, so
        /// without the library the list is empty and the built-in source is used instead.
        /// </summary>
        public static List<api> GetReloadedApiSourceFromLib()
        {
            var apiList = new List<api>();
            var version = LibraryLoader.ZalleviaRobotics3Version ?? LibraryLoader.UpdateZalleviaRobotics3Version();
            if (version == null)
                return apiList;

            var apiFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CODESYS", "Managed Libraries",
                LIB_PATH_ZALLEVIA, ZALLEVIA_ROBOTICS_3_LIB_NAME, version.ToString(), LIB_PATH_ZALLEVIA_ROBOTICS_3_API);
            foreach (var fileName in new[] { API_FILENAME, API_FILENAME_EXTENSION, API_FILENAME_DYNAMIC })
            {
                var file = Path.Combine(apiFolder, fileName);
                if (File.Exists(file))
                {
                    apiList.Add(new api() { api_filename = fileName, api_source = File.ReadAllText(file), has_var_global_allowed = true });
                }
            }

            return apiList;
        }
    }
}
