namespace Usgen
{
    /// <summary>
    /// Action to AD object
    /// </summary>
    enum EAction
    {
        /// <summary>
        /// Add specified AD object
        /// </summary>
        Add,

        /// <summary>
        /// Remove specified AD object
        /// </summary>
        Delete
    }
}
