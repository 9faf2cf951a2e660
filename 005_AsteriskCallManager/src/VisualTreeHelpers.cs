using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AsteriskCallManager
{
    /// <summary>
    /// Utility methods to help with the UI. 
    /// </summary>    
    public class VisualTreeHelpers
    {
        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="current">A direct or indirect child of the
        /// queried item.</param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter. If not matching item can be found, a null
        /// reference is being returned.</returns>    
        public static T FindAncestor<T>(DependencyObject current)            
                where T : DependencyObject
        {
            // need to support framework elements and content elements correctly
            var parent = current as FrameworkElement;

            // Logical parent tried first; a parent that is not a FrameworkElement counts as none.
            if (parent != null) parent = parent.Parent as FrameworkElement;

            // Content elements such as text runs are not FrameworkElements and need
            // ContentOperations for their parent.
            if (parent is null && current is ContentElement contentElement) parent = ContentOperations.GetParent(contentElement) as FrameworkElement;

            if (parent is null)
            {
                // Falls back to the visual parent when no logical parent was found.
                parent = VisualTreeHelper.GetParent(current) as FrameworkElement;
            }

            // Recurses until a T is found; null once no FrameworkElement parent remains.
            return parent is not null ? parent is not T ? FindAncestor<T>(parent) : (T)(DependencyObject)parent : null;
        }

        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// </summary>
        /// <param name="current">A direct or indirect child of the
        /// queried item.</param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter. If not matching item can be found, a null
        /// reference is being returned.</returns>    
        /// <remarks>Specialized method to find a parent UserControl</remarks>
        
        public static UserControl FindAncestor(DependencyObject current)
        {
            // Nearest enclosing UserControl, e.g. the control hosting a template element.
            return FindAncestor<UserControl>(current);
        }

        /// <summary>
        /// Finds a parent that matches a certain criteria must be specified.
        /// </summary>
        /// <typeparam name="T">The type of the queried items.</typeparam>
        /// <param name="current">A direct or indirect child of the
        /// queried item.</param>
        /// <param name="lookupItem">The item that is used for evaluating equality
        /// Furthermore, the found item must be an ancestor of this element.</param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter and matches <paramref name="lookupItem"/>. If not
        /// matching item can be found, a null reference is returned.</returns>
        public static T FindAncestor<T>(DependencyObject current, T lookupItem)                
                where T : DependencyObject
        {
            if (current is null)
            {
                return null;
            }

            // Visual parent only, so content elements and logical-only links are not followed
            // here.
            var parent = VisualTreeHelper.GetParent(current);

            if (parent is null)
            {
                return null;
            }

            // Matched with Equals on lookupItem, not type; current itself is never compared.
            return parent.Equals(lookupItem) ? (T)parent : FindAncestor(parent, lookupItem);
        }

        /// <summary>
        /// Finds a parent that matches a certain name.
        /// </summary>
        /// <typeparam name="T">The type of the queried items.</typeparam>
        /// <param name="current">A direct or indirect child of the
        /// queried item.</param>
        /// <param name="parentName">The matches are made against the
        /// Name property. Furthermore, the found item must be an ancestor
        /// of this element.</param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter and conditions. If not matching item can
        /// be found, a null reference is returned.</returns>
        public static T FindAncestor<T>(DependencyObject current, string parentName)                
                where T : DependencyObject
        {
            // A null name never matches, so it returns null at once.
            if (parentName is null)
            {
                return null;
            }

            while (true)
            {
                if (current is null)
                {
                    return null;
                }

                // Only Controls can match, so panels or other FrameworkElements with the name are
                // skipped; current itself is tested first.
                if ((current is T) && (current is Control) && ((Control)current).Name == parentName)
                {
                    return (T)current;
                }

                // Content-element parent preferred, otherwise the visual parent; null ends the
                // loop.
                current = (current is ContentElement contentElement ? ContentOperations.GetParent(contentElement) : null) ?? VisualTreeHelper.GetParent(current);
            }
        }

        /// <summary>
        /// Finds a Child of a given item by name and type. 
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="parent">A direct or indirect parent
        /// of the queried item.</param>
        /// <param name="childName">x:Name or Name of child. </param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter. If not matching item can be found, 
        /// a null parent is being returned.</returns>
        public static T FindChild<T>(DependencyObject parent, string childName)                
                where T : DependencyObject
        {
            // Confirm parent is valid. 
            if (parent is null)
            {
                return null;
            }

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            // Depth-first: each child's subtree is searched fully before its next sibling.
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // A child of the wrong type is searched below, and so is a T with the wrong name.
                if (child is not T)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild is not null)
                    {
                        break;
                    }
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement is not null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;

                        break;
                    }

                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild is not null)
                    {
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;

                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Finds a Child of a given item by name and type. 
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="parent">A direct or indirect parent
        /// of the queried item.</param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter. If not matching item can be found, 
        /// a null parent is being returned.</returns>        
        public static T FindChild<T>(DependencyObject parent)                
                where T : DependencyObject
        {
            //Check if this object is the specified one
            return parent is T child ? child : FindChild<T>(parent, null);
        }
    }
}
