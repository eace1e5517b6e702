/*
 * Holds named values set once at construction and exposes them as read-only properties through the
 * component-model type descriptor, so code that enumerates GetProperties, such as CsvWriter, sees
 * each value as a column. AddPropertyDescriptor keeps two dictionaries keyed by the same name in
 * step: one holds the descriptors and the other holds the values. Each RecordProperty reads its
 * value back by name through a record's GetDescriptorValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

/// <summary>
/// A read-only record whose properties are added at run time.
/// </summary>
class DynamicRecord : CustomTypeDescriptor
{
    private IDictionary<string, PropertyDescriptor> properties = new Dictionary<string, PropertyDescriptor>();
    private IDictionary<string, object> values = new Dictionary<string, object>();

    public object GetItem(string name)
    {
        // Throws KeyNotFoundException for an unknown name, whereas GetRawValue returns null.
        return values[name];
    }

    public override PropertyDescriptorCollection GetProperties()
    {
        return GetProperties(null);
    }

    public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
        // The attribute filter is ignored, and a new collection is built on each call.
        return new PropertyDescriptorCollection(properties.Values.ToArray());
    }

    protected RecordProperty AddProperty(string name, object value)
    {
        return AddPropertyDescriptor(new RecordProperty(this, name), value);
    }

    protected RecordProperty AddPropertyDescriptor(RecordProperty property, object value)
    {
        // The descriptor is added first, so a duplicate name throws ArgumentException here before
        // the values dictionary is changed.
        properties.Add(property.Name, property);
        values.Add(property.Name, value);
        return property;
    }

    protected object GetDescriptorValue(RecordProperty property)
    {
        return GetRawValue(property.Name);
    }

    protected object GetRawValue(string name)
    {
        if (values.ContainsKey(name))
        {
            return values[name];
        }
        return null;
    }

    /// <summary>
    /// A read-only property of a <see cref="DynamicRecord"/>.
    /// </summary>
    public class RecordProperty : PropertyDescriptor
    {
        private DynamicRecord owner;

        public RecordProperty(DynamicRecord owner, string name)
            : base(name, null)
        {
            this.owner = owner;
        }

        public DynamicRecord GetOwner()
        {
            return owner;
        }

        public override Type ComponentType
        {
            get { return typeof(object); }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override Type PropertyType
        {
            get
            {
                // The type follows the current value: a boxed int reports Int32, and a null value
                // reports object.
                object value = owner.GetDescriptorValue(this);
                if (value != null)
                {
                    return value.GetType();
                }
                return typeof(object);
            }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            // The lookup goes by name, so this descriptor reads the same-named value of any
            // DynamicRecord passed in. That value is null if the record lacks the name. Any other
            // component falls back to the owner's value.
            DynamicRecord record = component as DynamicRecord;
            if (record == null)
            {
                return owner.GetDescriptorValue(this);
            }
            return record.GetDescriptorValue(this);
        }

        public override void ResetValue(object component)
        {
            // Values are fixed at construction, so resetting or setting them throws.
            throw new InvalidOperationException();
        }

        public override void SetValue(object component, object value)
        {
            throw new InvalidOperationException();
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        protected object GetOwnerValue()
        {
            return owner.GetDescriptorValue(this);
        }
    }
}
