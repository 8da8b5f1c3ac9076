// Stand-in for System.Windows.Interactivity's Behavior<T> (Blend SDK): a behaviour attached to one object at a time.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// A piece of behaviour attached to one object of type T. Attach sets AssociatedObject and then
    /// calls OnAttached; Detach calls OnDetaching and then clears AssociatedObject.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>The object this behaviour is attached to, or null while detached.</summary>
        public T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another object.");
            if (!(dependencyObject is T target))
                throw new InvalidOperationException("The behavior can only be attached to a " + typeof(T).Name + ".");

            AssociatedObject = target;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
                return;

            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>Called after the behaviour is attached; AssociatedObject is set.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called when the behaviour is being detached; AssociatedObject is still set.</summary>
        protected virtual void OnDetaching()
        {
        }
    }
}
