/*
 * Text shown to users; the tests expect GetPreview's failure for a missing file to carry
 * string_FileNotExist.
 */
namespace Core.Shared.Translations
{
    public static class Strings
    {
        public const string string_FileNotExist = "The file does not exist.";
    }
}
