// Stand-in for the CMS framework (Elvavex): what FrontHtmlService.SetSeoForModel sets.
namespace Elvavex.Web.Models.Mvc;

public enum SeoSetType { Both }
