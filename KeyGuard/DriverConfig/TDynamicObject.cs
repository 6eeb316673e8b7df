/*
 * Exposes a device's parameters to a property grid as string properties whose values are read and
 * written through delegates supplied by the caller. Each AddProperty call wraps a getter and
 * setter in a private descriptor, and GetProperties hands the grid a snapshot of that list. When
 * the grid writes a changed value, the descriptor calls the setter and then tells the main form
 * that data changed. Members of the type-descriptor interface not needed for properties return
 * empty collections or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DriverConfig
{
    /// <summary>
    /// Объект для таблицы параметров: параметры устройства как изменяемые свойства
    /// </summary>
    public class TDynamicObject : ICustomTypeDescriptor
    {
        /// <summary>
        /// Главное окно: получает извещение об изменении
        /// </summary>
        readonly ConfigForm FMainForm;

        /// <summary>
        /// Свойства
        /// </summary>
        readonly List<PropertyDescriptor> FProperties = new List<PropertyDescriptor>();

        /// <summary>
        /// Конструктор объекта таблицы параметров
        /// </summary>
        /// <param name="AMainForm">Главное окно</param>
        public TDynamicObject(ConfigForm AMainForm)
        {
            FMainForm = AMainForm;
        }

        /// <summary>
        /// Добавление свойства
        /// </summary>
        /// <param name="AName">Имя свойства (уникальное)</param>
        /// <param name="ACaption">Подпись</param>
        /// <param name="ACategory">Раздел</param>
        /// <param name="AIsReadOnly">Только для чтения</param>
        /// <param name="AGetter">Чтение значения</param>
        /// <param name="ASetter">Запись значения</param>
        public void AddProperty(string AName, string ACaption, string ACategory, bool AIsReadOnly, Func<string> AGetter, Action<string> ASetter)
        {
            // No duplicate-name check is made here: each call appends one more descriptor, so the
            // caller must keep AName unique.
            FProperties.Add(new TPropertyDescriptor(this, AName, ACaption, ACategory, AIsReadOnly, AGetter, ASetter));
        }

        /// <summary>
        /// Место объекта для таблицы параметров
        /// </summary>
        public ISite GetSite()
        {
            // A new site with no container and no services is built on every call and is not kept
            // by the object.
            return new TSite();
        }

        #region ICustomTypeDescriptor
        public AttributeCollection GetAttributes() { return AttributeCollection.Empty; }
        public string GetClassName() { return nameof(TDynamicObject); }
        public string GetComponentName() { return null; }
        public TypeConverter GetConverter() { return new TypeConverter(); }
        public EventDescriptor GetDefaultEvent() { return null; }
        public PropertyDescriptor GetDefaultProperty() { return null; }
        public object GetEditor(Type AEditorBaseType) { return null; }
        public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
        public EventDescriptorCollection GetEvents(Attribute[] AAttributes) { return EventDescriptorCollection.Empty; }
        /// <summary>
        /// The list is copied to a new array on each call, so properties added after a call appear
        /// only on the grid's next request.
        /// </summary>
        public PropertyDescriptorCollection GetProperties() { return new PropertyDescriptorCollection(FProperties.ToArray()); }
        /// <summary>
        /// The attribute filter is ignored, so filtered requests also get every property.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] AAttributes) { return GetProperties(); }
        /// <summary>
        /// The descriptors ignore the component argument and reach values through their delegates,
        /// so returning this is enough.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor APropertyDescriptor) { return this; }
        #endregion

        /// <summary>
        /// Свойство-параметр
        /// </summary>
        private class TPropertyDescriptor : PropertyDescriptor
        {
            readonly TDynamicObject FOwner;
            readonly bool FIsReadOnly;
            readonly Func<string> FGetter;
            readonly Action<string> FSetter;

            /// <summary>
            /// The caption serves as both the display name and the description shown under the
            /// grid, while the category groups properties into sections.
            /// </summary>
            public TPropertyDescriptor(TDynamicObject AOwner, string AName, string ACaption, string ACategory, bool AIsReadOnly, Func<string> AGetter, Action<string> ASetter)
                : base(AName, new Attribute[] { new DisplayNameAttribute(ACaption), new CategoryAttribute(ACategory), new DescriptionAttribute(ACaption) })
            {
                FOwner = AOwner;
                FIsReadOnly = AIsReadOnly;
                FGetter = AGetter;
                FSetter = ASetter;
            }

            public override Type ComponentType { get { return typeof(TDynamicObject); } }
            public override bool IsReadOnly { get { return FIsReadOnly; } }
            /// <summary>
            /// Every value is a string, so any conversion to or from a device value happens inside
            /// the getter and setter.
            /// </summary>
            public override Type PropertyType { get { return typeof(string); } }
            /// <summary>
            /// Reset is not offered, and ResetValue below does nothing.
            /// </summary>
            public override bool CanResetValue(object AComponent) { return false; }
            public override void ResetValue(object AComponent) { }
            public override bool ShouldSerializeValue(object AComponent) { return false; }
            /// <summary>
            /// The getter runs on every read, so the grid always shows the current value and keeps
            /// no copy of its own.
            /// </summary>
            public override object GetValue(object AComponent) { return FGetter(); }

            public override void SetValue(object AComponent, object AValue)
            {
                // A value that is not a string becomes null before the comparison. For example, if
                // the getter returns "10" and the grid sends "10", nothing is written and the form
                // is not notified.
                if (FIsReadOnly || Equals(FGetter(), AValue as string))
                    return;
                // A null value is turned into "", so the setter never receives null.
                FSetter(AValue as string ?? "");
                // The main form is notified only after a real change to a writable property has
                // been stored.
                FOwner.FMainForm.OnChangedData();
            }
        }

        /// <summary>
        /// Место объекта: без контейнера и служб
        /// </summary>
        private class TSite : ISite
        {
            /// <summary>
            /// The site has no component or container and reports no design mode; GetService always
            /// returns null.
            /// </summary>
            public IComponent Component { get { return null; } }
            public IContainer Container { get { return null; } }
            public bool DesignMode { get { return false; } }
            public string Name { get; set; }
            public object GetService(Type AServiceType) { return null; }
        }
    }
}
