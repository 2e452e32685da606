namespace Gallerel.Model.Config
{
    /// <summary>
    /// This class represents an internal entity that holds information about a specific 'Claim'.
    /// </summary>
    public class InternalClaim
    {
        /// <summary>
        /// Gets or sets the claim key and is considered the claims primary key.
        /// </summary>
        /// <value>
        /// The claim key.
        /// </value>
        public string ClaimKey { get; set; }

        /// <summary>
        /// Gets or sets the claim value and is used to grant access to specific part of the Portal.
        /// </summary>
        /// <value>
        /// The claim value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the claim identifier and is the claims secondary key.
        /// </summary>
        /// <value>
        /// The claim identifier.
        /// </value>
        public int ClaimId { get; set; }

        /// <summary>
        /// Gets or sets the roles.
        /// </summary>
        /// <value>
        /// The roles.
        /// </value>
        public virtual ICollection<Role> Roles { get; set; }
    }
}
