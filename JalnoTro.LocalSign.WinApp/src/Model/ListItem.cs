namespace JalnoTro.LocalSign.WinApp.Model {
    /// <summary>
    /// Class that represents a text and value pair
    /// </summary>
    /// <remarks>Used for dropdown lists with item labels and values</remarks>
    public class ListItem {
        /// <summary>Gets or sets the text or label of a UI item.</summary>
        /// <value>The Text of the ListItem.</value>
        public string Name { get; set; }

        /// <summary>Gets or sets the value of a UI item.</summary>
        /// <value>The Value of the ListItem.</value>
        public string Value { get; set; }
    }
}
