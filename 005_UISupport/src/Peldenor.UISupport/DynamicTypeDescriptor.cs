/*
 * Lets a property grid show one object's properties with display names, descriptions, visibility
 * and read-only state that can change at run time. Install wraps the object's current type
 * descriptor in a DynamicCustomTypeDescriptor. It then registers, for that single instance, a
 * provider that returns this wrapper, so later TypeDescriptor lookups on the object see the
 * wrapped properties. Each wrapped property copies the four states once and passes value access to
 * the original descriptor. ResetProperties rebuilds the wrappers and drops any changes.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Peldenor.UISupport
{
    /// <summary>
    /// Names the resources a class's property texts come from (kept for the classes that carry it; texts are set in code).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ClassResourceAttribute : Attribute
    {
        public string BaseName { get; set; }

        public string KeyPrefix { get; set; }
    }

    /// <summary>
    /// Gives one object properties whose display name, description, visibility and read-only state can change at run
    /// time (what a property grid then shows through TypeDescriptor.GetProperties(object)).
    /// </summary>
    public static class ProviderInstaller
    {
        public static DynamicCustomTypeDescriptor Install(object instance)
        {
            // The provider in force is taken before the new one is added, so it becomes the parent
            // for the requests the new provider does not override.
            var parent = TypeDescriptor.GetProvider(instance);
            var descriptor = new DynamicCustomTypeDescriptor(parent.GetTypeDescriptor(instance));
            // Registered for this instance only, so other objects of the same class keep the
            // states their class declares.
            TypeDescriptor.AddProvider(new DynamicTypeDescriptionProvider(parent, descriptor), instance);
            return descriptor;
        }

        private class DynamicTypeDescriptionProvider : TypeDescriptionProvider
        {
            private readonly DynamicCustomTypeDescriptor _descriptor;

            public DynamicTypeDescriptionProvider(TypeDescriptionProvider parent, DynamicCustomTypeDescriptor descriptor) : base(parent)
            {
                _descriptor = descriptor;
            }

            public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
            {
                // Both arguments are ignored: every descriptor request through this provider gets
                // the one wrapper built in Install.
                return _descriptor;
            }
        }
    }

    public class DynamicCustomTypeDescriptor : CustomTypeDescriptor
    {
        private readonly ICustomTypeDescriptor _parent;
        private PropertyDescriptorCollection _properties;

        public DynamicCustomTypeDescriptor(ICustomTypeDescriptor parent) : base(parent)
        {
            _parent = parent;
            // Set* changes stay in this collection until ResetProperties replaces it. After that,
            // descriptors obtained earlier from GetProperty no longer affect what is shown.
            ResetProperties();
        }

        public CustomPropertyDescriptor GetProperty(string propertyName)
        {
            // Case-sensitive lookup; null when no property has that name.
            return _properties.Find(propertyName, false) as CustomPropertyDescriptor;
        }

        /// <summary>
        /// Back to the names and states the class declares.
        /// </summary>
        public void ResetProperties()
        {
            _properties = new PropertyDescriptorCollection(_parent.GetProperties().Cast<PropertyDescriptor>()
                .Select(pd => (PropertyDescriptor)new CustomPropertyDescriptor(pd)).ToArray());
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return _properties;
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            if (attributes == null || attributes.Length == 0)
                return _properties;
            // A BrowsableAttribute filter is compared with the current, possibly changed,
            // IsBrowsable, not the declared attribute. For example, a property hidden with
            // SetIsBrowsable(false) is left out when a grid asks for Browsable(true). Other filter
            // attributes must be among the property's declared attributes.
            return new PropertyDescriptorCollection(_properties.Cast<PropertyDescriptor>().Where(pd => attributes.All(a => a is BrowsableAttribute b ? b.Browsable == pd.IsBrowsable : pd.Attributes.Contains(a))).ToArray());
        }
    }

    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _inner;
        private string _displayName;
        private string _description;
        private bool _isBrowsable;
        private bool _isReadOnly;

        /// <summary>
        /// The four states are copied here once, so later changes to them are made only through the
        /// setters below.
        /// </summary>
        public CustomPropertyDescriptor(PropertyDescriptor inner) : base(inner)
        {
            _inner = inner;
            _displayName = inner.DisplayName;
            _description = inner.Description;
            _isBrowsable = inner.IsBrowsable;
            _isReadOnly = inner.IsReadOnly;
        }

        /// <summary>
        /// These overrides return the stored states rather than the inner descriptor's, so the
        /// setters take effect without changing the class.
        /// </summary>
        public override string DisplayName => _displayName;

        public override string Description => _description;

        public override bool IsBrowsable => _isBrowsable;

        public override bool IsReadOnly => _isReadOnly;

        public override Type ComponentType => _inner.ComponentType;

        public override Type PropertyType => _inner.PropertyType;

        public void SetDisplayName(string displayName)
        {
            _displayName = displayName;
        }

        public void SetDescription(string description)
        {
            _description = description;
        }

        public void SetIsBrowsable(bool isBrowsable)
        {
            _isBrowsable = isBrowsable;
        }

        public void SetIsReadOnly(bool isReadOnly)
        {
            _isReadOnly = isReadOnly;
        }

        public override object GetValue(object component) => _inner.GetValue(component);

        public override void SetValue(object component, object value) => _inner.SetValue(component, value);

        public override bool CanResetValue(object component) => _inner.CanResetValue(component);

        public override void ResetValue(object component) => _inner.ResetValue(component);

        public override bool ShouldSerializeValue(object component) => _inner.ShouldSerializeValue(component);
    }
}
