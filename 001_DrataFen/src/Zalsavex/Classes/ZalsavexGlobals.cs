/*
 * Process-wide static holders for the two melding view models and for the current user's lookup,
 * rights flag and id, plus a builder for a call's web link.
 */
using DrataFen.Config;
using DrataFen.Zalsavex.ViewModels;
using ZALSAVEX.CallApplication.OutlookAddin.Models;

namespace DrataFen.Zalsavex.Classes
{
    public static class ZalsavexGlobals
    {
        public static CreateNewMeldingViewModel CreateNewMeldingViewModel { get; set; }
        public static AddToExistingMeldingViewModel AddToExistingMeldingViewModel { get; set; }

        public static UserLookupModel CurrentUser { get; set; }
        public static bool CurrentUserHasSupplierOrZalsavexSupportRight { get; set; }
        public static int? CurrentUserId { get; set; }

        /// <summary>
        /// Removes every "-webservice" from zalsavex_base_url and appends the call view path. For
        /// example, a base of "abc-webservice" with id 42 gives "abc/secured/CallView?id=42".
        /// </summary>
        public static string CreateLink(int id)
        {
            var zalsavexBase= AppConfig.zalsavex_base_url.Replace("-webservice", string.Empty);
            return $"{zalsavexBase}/secured/CallView?id={id}";
        }
    }
}
