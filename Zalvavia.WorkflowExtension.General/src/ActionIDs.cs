/*
 * Holds the fixed GUID for each workflow action in this extension, one static field per action.
 * Each action class reads its field in its Id property and returns it through Guid.ToString(), so
 * these values are the Id strings the actions report. The fields are parsed once, when the class
 * is first used, and are only read after that.
 */
namespace Zalvavia.Workflow.Extension.General
{
    /// <summary>
    /// Holds only static fields, with no instance state, and nothing here constructs it. A new
    /// action needs a field with a new GUID, because two actions given the same field or value
    /// would report equal Id strings.
    /// </summary>
    public class ActionIds
    {

        /// <summary>
        /// static readonly is used because Guid is a struct and cannot be a const. Guid.Parse
        /// accepts the braced form, but ToString() writes the default format, lowercase and without
        /// braces, so CheckCharSetAction.Id is 2f955dbc-0547-408a-8aea-57b36ee6081e. A literal that
        /// is not a valid GUID would make Guid.Parse throw during static initialization, which
        /// shows up as a TypeInitializationException on first access to any field.
        /// </summary>
        public static readonly Guid CheckCharSet = Guid.Parse("{2F955DBC-0547-408A-8AEA-57B36EE6081E}");
        public static readonly Guid CheckFileAndFolderPermissions = Guid.Parse("{33C3C45C-AC25-4812-8A38-1C9646B16639}");
        public static readonly Guid CheckFileAndFolderSyntax = Guid.Parse("{F5AB3EC1-0589-4642-B9F8-7FFE378FE37F}");
        public static readonly Guid CheckFileChecksum = Guid.Parse("{91E7173A-0DD7-4E95-AF7B-550B017F0329}");
        public static readonly Guid CheckFileContent = Guid.Parse("{CDEF3524-5032-47D4-9F11-EF9697DC2E05}");
        public static readonly Guid CheckFileExistence = Guid.Parse("{196CFC86-D816-4B0E-8D72-A143CF753423}");
        public static readonly Guid CheckFileSize = Guid.Parse("{834933BC-186F-4FD2-9392-D3197EB13EB1}");
        public static readonly Guid CheckFileSizeInterval = Guid.Parse("{F2421D09-CB90-4908-96FE-4E0ABFA44B60}");
        public static readonly Guid CheckFilesProperty = Guid.Parse("{A92D6C6D-CDA9-4DF5-BD01-7F44CFE8F6A6}");
        public static readonly Guid CheckFileWritable = Guid.Parse("{F6CDE35A-72C9-47C8-AFF8-0F94E660C160}");
        public static readonly Guid CheckFolderContent = Guid.Parse("{009BEAE8-2A7D-4DCA-9153-22B6490FBF10}");
        public static readonly Guid CheckFolderExistence = Guid.Parse("{6B147705-79F9-419A-B66C-8076D4A7AC1E}");
        public static readonly Guid CheckForEmptyFolders = Guid.Parse("{DD658E37-CC7F-4A45-A6FD-C584B318E692}");
        public static readonly Guid CheckIfPathExists_AdvancedOptions = Guid.Parse("{251CF585-0D62-4176-9316-CF2D506DC723}");
        public static readonly Guid CheckIfPathIsNetworkResource = Guid.Parse("{2F225BD7-91EA-4C81-8AC3-BDA9DD4AFEFC}");
        public static readonly Guid CheckSymbolicLink = Guid.Parse("{318CA067-4372-4B02-96CE-D896AB0B495A}");
        public static readonly Guid CheckVariable = Guid.Parse("{21587436-B58E-44DE-86C9-9C92C3012655}");
        public static readonly Guid CompareVariableValues = Guid.Parse("{1DD9B2F4-8EA2-499B-AA67-4D5B9C36EB44}");
        public static readonly Guid ConvertDate = Guid.Parse("{C62A62CA-0505-4755-8D59-7E940A63B7B6}");
        public static readonly Guid ConvertStringToRegex = Guid.Parse("{82318FDB-0F10-4511-8539-7FFD1DBC0655}");
        public static readonly Guid ConvertTextToXml = Guid.Parse("{5332AA4D-0604-405E-B2C2-A1542FC9A4B0}");
        public static readonly Guid ConvertXmlToText = Guid.Parse("{59707C3B-ED5D-412F-B184-58D9BAC75344}");
        /// <summary>
        /// Because Id returns the lowercase, unbraced form, an Id string has to be compared with
        /// ToString() of a field rather than with the literal text written here.
        /// </summary>
        public static readonly Guid CopyFileOrFolder = Guid.Parse("{A1A0395C-2E59-4030-A336-DEE0470EE73A}");
        public static readonly Guid CreateFolder = Guid.Parse("{AC9698D1-12E0-4C6D-9E29-320DF26BDE67}");
        public static readonly Guid CreateGUID = Guid.Parse("{006AB8D9-97D5-441A-871A-F088CD78B332}");
        public static readonly Guid CreateSymbolicLink = Guid.Parse("{25570407-0056-4149-8351-BD9CF3F7F1A5}");
        public static readonly Guid DateDiff = Guid.Parse("{87612D83-B255-4D32-B39E-F910EF1E1D30}");
        public static readonly Guid DecodeFromBase64 = Guid.Parse("{77C82FDB-AD53-4611-AF45-19CE408C7E0C}");
        public static readonly Guid DeleteFileOrFolder = Guid.Parse("{15BE0DA3-91FA-4021-809B-299A873F4DC9}");
        public static readonly Guid DownloadFile = Guid.Parse("{153DE618-82AD-4BA5-83CD-274D5A63E209}");
        public static readonly Guid EncodeToBase64 = Guid.Parse("{2D6F2866-7D1F-42E2-A7D3-D37EF7D17184}");
        public static readonly Guid ExamineFile = Guid.Parse("{A96204CA-8D0F-4376-8901-876E6D10633E}");
        public static readonly Guid GetDate = Guid.Parse("{9751DF14-96D8-4FD6-8B45-CCAA442D0867}");
        public static readonly Guid GetFileContent = Guid.Parse("{18CC8178-4579-43B5-BD3B-A0FC1D12A017}");
        public static readonly Guid GetFileSize = Guid.Parse("{4FFA1B41-08FF-49B1-BCA8-3494C1B66CBD}");
        public static readonly Guid GetFileTimeProperty = Guid.Parse("{DD71346B-20D5-4143-837B-49B50C324C5A}");
        public static readonly Guid GetFolderSize = Guid.Parse("{4DA4C9AB-7738-487F-8014-DB52E176EB3C}");
        public static readonly Guid GetTextLength = Guid.Parse("{7A105643-5515-4A42-A163-27E2FAA23770}");
        public static readonly Guid GetVariables = Guid.Parse("{3F4821DD-89F4-458F-8687-0D406F838C72}");
        public static readonly Guid InfoOutput = Guid.Parse("{CBDC66D4-D56B-44A0-B1EC-7043B2D4B5E7}");
        public static readonly Guid InfoOutputAsLink = Guid.Parse("{F429DEAC-65D7-4C6F-A681-635FAA6EC7C2}");
        /// <summary>
        /// Moving has separate entries for files and for folders, whereas copying and deleting each
        /// use a single entry for both.
        /// </summary>
        public static readonly Guid MoveFile = Guid.Parse("{A3CBBA89-4573-4F38-8676-8FFF18A89A2A}");
        public static readonly Guid MoveFolder = Guid.Parse("{77234EAE-A6FF-4B9B-B12F-BF283D2C8638}");
        public static readonly Guid MultiReplace = Guid.Parse("{AACC1378-8940-401E-9115-8F01DC55C296}");
        public static readonly Guid OutFile = Guid.Parse("{767D5017-144F-495D-9935-7D66ACD94889}");
        public static readonly Guid PrintMessage = Guid.Parse("{CC46B823-D98F-4664-BDD9-111601719ADD}");
        public static readonly Guid RemoveVariable = Guid.Parse("{A97E81E4-4571-426C-9024-0CBAF48483A8}");
        public static readonly Guid SetFileAttributes = Guid.Parse("{29969A86-D906-4C39-B583-740D665251EB}");
        public static readonly Guid SetVariable = Guid.Parse("{F17195AD-44F0-4B71-B1F9-4ED579C79877}");
        public static readonly Guid SetVariableDouble = Guid.Parse("{D32A3089-0FEB-4607-99EF-79BC4CAF8D47}");
        public static readonly Guid SetVariableInteger = Guid.Parse("{C7364E2E-0B84-4C2D-A303-FDD135A9CA17}");
        public static readonly Guid SetVariableXML = Guid.Parse("{79855043-4752-4E6C-A6FB-26436F37122C}");
        public static readonly Guid WriteValueToFile = Guid.Parse("{31ED659C-293F-4A4B-9A26-2CD54804CDC3}");
    }
}
