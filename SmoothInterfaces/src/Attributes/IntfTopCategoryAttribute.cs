/*
 * Marker attribute with no members; it defines no constructor arguments or usage restrictions.
 */
using System;

namespace SmoothInterfaces.Attributes
{
    public class IntfTopCategoryAttribute : Attribute
    {
    }
}
