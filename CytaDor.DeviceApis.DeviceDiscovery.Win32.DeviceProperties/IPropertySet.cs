using CytaDor.DeviceApis.ModelBase;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties
{
    public interface IPropertySet : IEnumerable<IProperty>
    {
        /// <summary>
        ///     Determines whether the property set contains the specified property.
        /// </summary>
        /// <param name="propertyId">The identifier of the property.</param>
        /// <returns><c>true</c> if the property set contains the specified property; otherwise, <c>false</c>.</returns>
        bool HasProperty(PropertyId propertyId);

        /// <summary>
        ///     Attempts to return the identified device property.
        /// </summary>
        /// <param name="propertyId">The identifier of the property.</param>
        /// <param name="property">The property, if it exists.</param>
        /// <returns><c>true</c> if the property was succesfully retrieved; otherwise, <c>false</c>.</returns>
        bool TryGetProperty(PropertyId propertyId, out Property property);

        /// <summary>
        ///     Determines whether the property set contains the specified property and its valued matches.
        /// </summary>
        /// <typeparam name="T">The expected type of the value.</typeparam>
        /// <param name="propertyId">The identifier of the property.</param>
        /// <param name="value">The expected value.</param>
        /// <returns><c>true</c> if the property is present and its value matches; otherwise, <c>false</c>.</returns>
        bool HasPropertyValue<T>(PropertyId propertyId, T value);

        /// <summary>
        ///     Gets the property value with the specified identifier.
        /// </summary>
        /// <param name="propertyId">The identifier of the property.</param>
        /// <returns>The property.</returns>
        DeviceApis.ModelBase.Option<Property> GetProperty(PropertyId propertyId);
    }
}
