/*
 * Lets a behavior take part in data binding by copying its element's BindingContext onto itself at
 * attach time and again whenever the element's context changes, keeping the element in
 * AssociatedObject.
 */
using System;
using Xamarin.Forms;

namespace Cyrotor.Behaviors
{
    public abstract class BindableBehavior<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T visualElement)
        {
            base.OnAttachedTo(visualElement);
            AssociatedObject = visualElement;
            // A null context is skipped here; a later context arrives through the event below.
            if (visualElement.BindingContext != null)
                BindingContext = visualElement.BindingContext;
            visualElement.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T view)
        {
            view.BindingContextChanged -= OnBindingContextChanged;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Copies whatever the element now holds, null included.
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
