namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Genders that are supported by acoustic models.
    /// </summary>
    public enum UserGender
    {
        /// <summary>
        /// The gender is not set.
        /// </summary>
        NotSet = 0,
        /// <summary>
        /// Male.
        /// </summary>
        Male = 1,
        /// <summary>
        /// Female.
        /// </summary>
        Female = 2,
        /// <summary>
        /// Text and domain independent acoustic model.
        /// </summary>
        GenderIndependent = 3,
    }
}
