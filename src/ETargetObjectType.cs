namespace Usgen
{
    /// <summary>
    /// Chooses both the object class and the default container used for creation and removal.
    /// </summary>
    enum ETargetObjectType
    {
        /// <summary>
        /// AD Users
        /// </summary>
        Users,

        /// <summary>
        /// AD workstations
        /// </summary>
        Workstations
    }
}
