/*
 * A view model for a modal dialog that creates or edits one string property of any object. The
 * caller passes a lambda that selects that property. The current value is read into Value before
 * the dialog is shown. The text is written back by reflection only when the dialog returns true.
 * Name and LengthString are set before each dialog so the view can bind to them.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Waf.Applications;
using System.ComponentModel.DataAnnotations;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public class AddNewEntityViewModel : DialogViewModel<IAddNewEntity>
    {
        public const String NamePropertyName = "Name";
        public const String ValuePropertyName = "Value";

        private string _name = "";
        private string _value = "";
        /// <summary>
        /// The length limit for the string, passed in by the CreateNew and Edit callers; it
        /// defaults to 10000 there.
        /// </summary>
        private int _lengthString;
        private bool _isValid;

        public AddNewEntityViewModel(IAddNewEntity view) : base(view) { }

        public int LengthString
        {
            get { return _lengthString; }
            private set
            {
                // This equality check stops a PropertyChanged notification when the value is
                // assigned again unchanged.
                if (_lengthString == value)
                    return;

                _lengthString = value;
                RaisePropertyChanged("LengthString");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;

                _name = value;
                RaisePropertyChanged(NamePropertyName);
            }
        }

        /// <summary>
        /// Compiles the lambda on every call and runs it on the entity, so Value starts with the
        /// property's current text.
        /// </summary>
        public void SetValue<T>(T entity, Expression<Func<T, string>> pathToValue)
        {
            Func<T, String> valueTo = pathToValue.Compile();
            Value = valueTo(entity);            
        }

        /// <summary>
        /// Writes Value into the property that the lambda selects, so the lambda must be a plain
        /// property access.
        /// </summary>
        internal void Apply<T>(T entity, Expression<Func<T, string>> pathToValue)
        {            
            var propertyInfo = GetPropertyInfo(pathToValue);
            propertyInfo.SetValue(entity, Value,null);
        }

        /// <summary>
        /// With AllowEmptyStrings false, null, empty and whitespace-only text all fail this rule.
        /// </summary>
        [Required(ErrorMessage = "Требуется указать непустое значение", AllowEmptyStrings = false)]
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;

                _value = value;
                RaisePropertyChanged(ValuePropertyName);
            }
        }

        /// <summary>
        /// Builds a new T with its parameterless constructor and sets only the selected property
        /// from Value.
        /// </summary>
        private T CreateNew<T>(Expression<Func<T, string>> pathToValue, int length = 10000) where T: new()
        {
            LengthString = length;            
            var propertyInfo = GetPropertyInfo(pathToValue);
            var newEntity = new T();
            propertyInfo.SetValue(newEntity, Value, null);
            return newEntity;
        }

        /// <summary>
        /// Only a true dialog result creates an entity; false or null returns default(T), which is
        /// null for reference types. Value is not cleared here, so the dialog opens with whatever
        /// text this instance last held.
        /// </summary>
        public T CreateNew<T>(string name, Expression<Func<T, string>> pathToValue, IView owner, int length = 10000) where T: new()
        {
            Name = name;
            LengthString = length;
            var dialogResult = ViewCore.ShowDialog(owner);
            if (dialogResult == true)
                return CreateNew(pathToValue);

            return default(T);
        }

        /// <summary>
        /// On cancel the entity is left untouched, because Apply runs only after a true result.
        /// </summary>
        public bool Edit<T>(T entity, string name, Expression<Func<T, string>> pathToValue, IView owner, int length = 10000)
        {
            Name = name;
            LengthString = length;
            SetValue(entity, pathToValue);           
            var dialogResult = ViewCore.ShowDialog(owner);
            
            if (dialogResult == true)
            {
                Apply(entity, pathToValue);
                return true;
            }

            return false;
        }

        /// <summary>
        /// For x =&gt; x.Code this returns the PropertyInfo of Code. For x =&gt; x.Code.Trim() it
        /// throws, because the body is a method call and not a member access. A field access also
        /// throws, because the member is not a property.
        /// </summary>
        private PropertyInfo GetPropertyInfo<T>(Expression<Func<T, string>> pathToValue)
        {
            if (pathToValue == null)
            {
                throw new ArgumentNullException(@"pathToValue");
            }

            


            var member = pathToValue.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException(@"Invalid argument", @"propertyExpression");
            }

           
            var propInfo = member.Member as PropertyInfo;
            if (propInfo == null)
            {
                throw new ArgumentException(@"Argument is not a property", @"propertyExpression");
            }

            return propInfo;
        }
        
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid == value)
                    return;

                _isValid = value;
                RaisePropertyChanged("IsValid");
            }
        }

    }
}
