/*
 * Carries several command parameters in one object. In XAML it works as a markup extension that
 * returns itself, or as a multi-value converter that packs a MultiBinding's values into a new
 * pack. Values are read either by index with Get and TryGet, or in order through a cursor with
 * Take and TryTake, which Reset rewinds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace evrorio.corelib.asyncex.command
{
    public sealed class CommandParameterPack : MarkupExtension, IMultiValueConverter
    {
        private readonly List<object> _params;
        private int _nextIndex;

        public int Count
        {
            get { return _params.Count; }
        }

        public CommandParameterPack()
        {
            _params = new List<object>();
        }

        public CommandParameterPack(params object[] values)
        {
            _params = new List<object>(values);
        }

        public object Get(int index)
        {
            // An index past the end gives null; a negative index reaches the list indexer and
            // throws.
            if (index >= _params.Count)
            {
                return null;
            }

            return _params[index];
        }

        public T Get<T>(int index)
        {
            if (index >= _params.Count)
            {
                return default(T);
            }

            var val = _params[index];
            // A value of another type, or null, yields default(T) rather than throwing; for
            // example, Get<int>(0) on a string gives 0.
            return val is T ? (T)val : default(T);
        }

        public bool TryGet<T>(int index, out T result)
        {
            result = default(T);
            var ret = false;

            if (index < _params.Count)
            {
                var val = _params[index];
                if (val is T)
                {
                    result = (T)val;
                    ret = true;
                }
                else if (val is string && typeof(T) == typeof(bool))
                {
                    bool temp;
                    ret = bool.TryParse((string)val, out temp);
                    if (ret)
                    {
                        result = (T)(object)temp;
                    }
                }
            }

            return ret;
        }

        public object Take()
        {
            if (_nextIndex >= _params.Count)
            {
                return null;
            }

            return _params[_nextIndex++];
        }

        public T Take<T>()
        {
            if (_nextIndex >= _params.Count)
            {
                return default(T);
            }

            // The cursor advances even when the value has the wrong type, so a mismatched Take
            // skips that value for good.
            var val = _params[_nextIndex++];
            return val is T ? (T)val : default(T);
        }

        public bool TryTake<T>(out T result)
        {
            result = default(T);
            var ret = false;

            if (_nextIndex < _params.Count)
            {
                var val = _params[_nextIndex++];
                if (val is T)
                {
                    result = (T)val;
                    ret = true;
                }
            };
            
            return ret;
        }

        /// <summary>
        /// Accepts either a bool or any value whose ToString parses as one; a null value still uses
        /// up its slot and returns false.
        /// </summary>
        public bool TryTakeBool(out bool result)
        {
            result = false;
            var arg = Take();
            if (arg == null)
            {
                return false;
            }

            return bool.TryParse(arg.ToString(), out result);
        }

        public bool HasNext()
        {
            return _nextIndex < _params.Count;
        }

        public void Reset()
        {
            _nextIndex = 0;
        }

        /// <summary>
        /// Rewinds the cursor as well, so the next Take starts from the first value added
        /// afterwards.
        /// </summary>
        public void Clear()
        {
            Reset();
            _params.Clear();
        }

        public CommandParameterPack Add(object param)
        {
            _params.Add(param);
            return this;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A fresh pack for each conversion keeps each cursor at zero.
            return new CommandParameterPack(values);
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Null when the value is not a pack.
            return (value as CommandParameterPack)?._params.ToArray();
        }
    }
}
