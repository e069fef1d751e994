/*
 * Makes two custom-field variants compare as equal when their ProductCode values are equal.
 */
using Renberen.Entidades;
using System;
using System.Collections.Generic;

namespace ECommerce.View.ProductDescription
{
    public class CustomFieldsProductCodeComparer : IEqualityComparer<ProductCustomFieldsVariantVM>
    {
        public bool Equals(ProductCustomFieldsVariantVM x, ProductCustomFieldsVariantVM y)
        {
            // Equality and hash use only ProductCode, so equal items get equal hashes.
            return x.ProductCode.Equals(y.ProductCode);
        }

        public int GetHashCode(ProductCustomFieldsVariantVM obj)
        {
            return obj.ProductCode.GetHashCode();
        }
    }
}
