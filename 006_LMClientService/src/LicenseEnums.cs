namespace LMClientService
{
    /// <summary>
    /// Result of one licence validation of a role with the License Manager Server.
    /// </summary>
    public enum LICENSE_STATUS
    {
        ROLE_NOT_CONFIGURED,
        VALID,
        INVALID,
        VALID_PRE_EXPIRY,
        VALID_EXPLICIT_GRACE
    }

    /// <summary>
    /// Roles a site can be licensed for. The name goes into the licence URL, and its lower-case
    /// form into the GraceStartTime-{role} setting and the IntendedRole comparison.
    /// </summary>
    public enum CONFIGURED_ROLES
    {
        CORE,
        EDGE,
        CSG,
        SYMMETRIC
    }
}
