namespace DICOMMapperLib
{
    /// <summary>
    /// Represents file processing state
    /// </summary>
    public enum MappingState
    {
        /// <summary>
        /// Record is new
        /// </summary>
        New = 0,
        /// <summary>
        /// Mapping success
        /// </summary>
        Success = 1,
        /// <summary>
        /// Mapping failed
        /// </summary>
        Failed = 2,
        /// <summary>
        /// Rule not exists
        /// </summary>
        RuleNotExists = 3,
        /// <summary>
        /// File not Exists
        /// </summary>
        FileNotExist = 4,
    }

}
