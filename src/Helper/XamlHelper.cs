using System;
using System.Windows;
using System.Windows.Media;

namespace Zallevia.Robotics.Helper
{
    internal static class XamlHelper
    {
        /// <summary>
        /// Walks the visual tree upward, one level per recursive call, and returns null at the
        /// root.
        /// </summary>
        public static T FindParentOfType<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            if (parentObject is T parent)
            {
                return parent;
            }

            //use recursion to proceed with next level
            return FindParentOfType<T>(parentObject);
        }

        /// <summary>
        /// Get the parent of the <see cref="DependencyObject"/> in question up to a certain depth defined by a type
        /// </summary>
        /// <typeparam name="T">the type of parent to resolve to</typeparam>
        /// <param name="child"></param>
        /// <returns>The first parent that matches the <see cref="Type"/> <typeparamref name="T"/>, otherwise null </returns>
        public static T GetParentObject<T>(this DependencyObject child) where T : DependencyObject
        {
            if (child == null) return null;

            // ContentElements have no visual parent, so the logical parent is tried first, then
            // the FrameworkContentElement's Parent.
            if (child is ContentElement contentElement)
            {
                var parent = ContentOperations.GetParent(contentElement);
                if (parent is T fe)
                {
                    return fe;
                }

                var fce = contentElement as FrameworkContentElement;
                if (fce?.Parent is T)
                {
                    return fce.Parent as T;
                }
                // A null Parent ends the search here, since a null child returns null.
                return GetParentObject<T>(fce?.Parent);
            }

            if (child is FrameworkElement frameworkElement)
            {
                // An element in a template has no logical parent, so its visual parent is taken.
                var parent = frameworkElement.Parent ?? VisualTreeHelper.GetParent(frameworkElement);
                if (parent is T t)
                {
                    return t;
                }

                return GetParentObject<T>(parent);
            }

            // Anything that is neither a ContentElement nor a FrameworkElement falls back to the
            // visual tree walk.
            return FindParentOfType<T>(child);
        }
    }
}
