/*
 * Base class for bindable models: RaisePropertyChanged fires PropertyChanged with the caller's
 * member name, and the two RaiseAndSetIfChanged overloads store a new value and notify only when
 * it differs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Checker.Lib.Reactive
{
    public class ReactiveModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>属性设置值触发通知机制</summary>
        public TRet RaiseAndSetIfChanged<TRet>(ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
        {
            // Without a property name, nothing is stored or raised; the new value is only
            // returned.
            if (string.IsNullOrEmpty(propertyName))
            {
                return newValue;
            }

            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
            {
                // Equal values hash alike, so they return here with no event.
                if (backingField?.GetHashCode() == newValue?.GetHashCode())
                {
                    return newValue;
                }
            }

            // The field is assigned before the event, so handlers reading the property see the new
            // value.
            backingField = newValue;
            this.RaisePropertyChanged(propertyName);
            return newValue;
        }

        /// <summary>
        /// Keeps the field pointing at the list's own instance whose Value equals newValue's, so a
        /// selection built elsewhere maps onto the displayed item. Comparisons are by reference,
        /// since ComboxNameValue does not override Equals.
        /// </summary>
        public ComboxNameValue<T>? RaiseAndSetIfChanged<T>(ref ComboxNameValue<T>? backingField, ComboxNameValue<T>? newValue, IList<ComboxNameValue<T>> list, [CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                backingField = newValue;
                return backingField;
            }
            // A null value clears the field and raises only if the field held an item.
            if (newValue == null)
            {
                var eq = EqualityComparer<ComboxNameValue<T>>.Default.Equals(backingField, newValue);
                backingField = newValue;
                if (!eq)
                {
                    RaisePropertyChanged(propertyName);
                }
                return backingField;
            }
            foreach (var item in list)
            {
                if (newValue.Value != null && newValue.Value.Equals(item.Value))
                {
                    var eq = EqualityComparer<ComboxNameValue<T>>.Default.Equals(backingField, item);
                    backingField = item;
                    if (!eq)
                    {
                        RaisePropertyChanged(propertyName);
                    }
                    return backingField;
                }
            }
            // When no list item matches, or newValue.Value is null, the field stays as it was and
            // no event fires. For example, a list holding A and B given a new entry for C leaves
            // the selection unchanged.
            return backingField;
        }
    }
}
