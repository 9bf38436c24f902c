namespace Lantano.Maintenance.Core.ViewModels
{
    /// <summary>
    /// A navigation object carrying only an id. Navigation hands its properties to the target's
    /// Init by name, so the property is named as the Init parameter: id.
    /// </summary>
    public class IdParameter<T>
    {
        public IdParameter(T id)
        {
            this.id = id;
        }

        public T id { get; }
    }
}
