/*
 * Contract for setting a property, chosen by name, from a boxed value.
 */
using System;

namespace Cyrotor.Interfaces
{
    public interface ISetPropertyValue
    {
        void SetPropertyValue(string propertyName, Object value);
    }
}
