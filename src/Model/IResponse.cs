namespace VelraTro.Model
{
    /// <summary>
    /// A response read from the platform.
    /// </summary>
    public interface IResponse
    {
    }
}
