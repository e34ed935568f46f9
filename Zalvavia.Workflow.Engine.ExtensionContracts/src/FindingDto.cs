namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    /// <summary>
    /// Empty strings are stored as null for every field, so an empty value and an unset value look
    /// the same to readers of these properties.
    /// </summary>
    public class FindingDto
    {
        /// <summary>
        /// Backing field for the null-normalising setter; assign through the property so an empty
        /// string stays out.
        /// </summary>
        private string _subjectCode;

        /// <summary>
        /// Value will automatically be changed to null if the given value is an empty string
        /// </summary>
        public string SubjectCode
        {
            get => _subjectCode;
            set => _subjectCode = string.IsNullOrEmpty(value) ? null : value;
        }

        private string _itemType;

        /// <summary>
        /// Value will automatically be changed to null if the given value is an empty string
        /// </summary>
        public string ItemType
        {
            get => _itemType;
            set => _itemType = string.IsNullOrEmpty(value) ? null : value;
        }

        private string _itemId;

        /// <summary>
        /// Value will automatically be changed to null if the given value is an empty string
        /// </summary>
        public string ItemId
        {
            get => _itemId;
            set => _itemId = string.IsNullOrEmpty(value) ? null : value;
        }
    }

}
