/*
 * Pairs a value with a display name for combo boxes, taking the name from a ResourceManager when
 * none is given. The name is resolved lazily on first read and then cached. The static helpers
 * build one entry per enum member, in Enum.GetValues order.
 */
using System;
using System.Text.Json.Serialization;

namespace Checker.Lib.Reactive
{
    public class ComboxNameValue<T> 
    {
        /// <summary>名字</summary>
        [JsonIgnore]
        private string? _Name;

        private Type? _Type;

        /// <summary>类型</summary>
        [JsonIgnore]
        public Type? Type { get => _Type; set => _Type = value; }

        /// <summary>名字</summary>
        [JsonIgnore]
        public string? Name
        {
            get
            {
                // An empty result is not cached, so a null Value is looked up again on every read.
                if (string.IsNullOrEmpty(_Name))
                {
                    _Name = GetValueText(Value);
                }
                return _Name;
            }
            set => _Name = value;
        }

        [JsonIgnore]
        private System.Resources.ResourceManager? rm;

        /// <summary>值</summary>
        private T? _Value;

        public ComboxNameValue() { }
        /// <param name="name">用于组合框数据</param>
        public ComboxNameValue(System.Resources.ResourceManager resourceManager, T? value, string? name = null)
        {
            // Storing a null name only defers the lookup; rm is assigned before any read of Name,
            // so the later lookup can use it.
            Name = name;
            Value = value;

            rm = resourceManager;
        }

        public T? Value { get => _Value; set => _Value = value; }

        public override string? ToString()
        {
            return Name;
        }

        private string? GetValueText(T? value)
        {
            if (value == null)
            {
                return "";
            }
            string cName = typeof(T).Name;
            if (Type != null)
            {
                cName = Type.Name; // 类型名称
            }
            // The key is the type name, or Type.Name when Type is set, joined to the value; for
            // example, T named Mode with value Auto gives Mode_Auto.
            string rName = $"{cName}_{value}";

            string? str = rm?.GetString(rName);
            // A missing or blank resource logs an error and falls back to the value's own ToString
            // text.
            if (string.IsNullOrWhiteSpace(str))
            {
                Logger.Instance.LogError($"资源文件中未配置{rName}项");
                str = value?.ToString();
            }
            return str;
        }
        public static void FillEnumList(System.Resources.ResourceManager resourceManager, System.Collections.ObjectModel.ObservableCollection<ComboxNameValue<T>?> list)
        {
            list.Clear();
            // Enum.GetValues throws when T is not an enum type.
            foreach (T obj in Enum.GetValues(typeof(T)))
            {
                list.Add(new ComboxNameValue<T>(resourceManager, obj));
            }
        }
        public static System.Collections.ObjectModel.ObservableCollection<ComboxNameValue<T>?> CreateEnumList(System.Resources.ResourceManager resourceManager)
        {
            System.Collections.ObjectModel.ObservableCollection<ComboxNameValue<T>?> list = new System.Collections.ObjectModel.ObservableCollection<ComboxNameValue<T>?>();
            foreach (T obj in Enum.GetValues(typeof(T)))
            {
                list.Add(new ComboxNameValue<T>(resourceManager, obj));
            }
            return list;
        }
    }
}
