namespace VelraTro.Model
{
    /// <summary>
    /// A value object of the model.
    /// </summary>
    public interface IEntity
    {
    }
}
