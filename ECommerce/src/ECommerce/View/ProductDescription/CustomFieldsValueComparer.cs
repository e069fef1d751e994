/*
 * Makes two custom-field variants compare as equal when their CustomValue values are equal.
 */
using Renberen.Entidades;
using System;
using System.Collections.Generic;

namespace ECommerce.View.ProductDescription
{
    public class CustomFieldsValueComparer : IEqualityComparer<ProductCustomFieldsVariantVM>
    {
        public bool Equals(ProductCustomFieldsVariantVM x, ProductCustomFieldsVariantVM y)
        {
            // Equality and hash use only CustomValue, so equal items get equal hashes.
            return x.CustomValue.Equals(y.CustomValue);
        }

        public int GetHashCode(ProductCustomFieldsVariantVM obj)
        {
            return obj.CustomValue.GetHashCode();
        }
    }
}
