// Stand-in for the platform's Kingdee.BOS.Expression.Calc: works out assignment formulas "NAME = expression" (several split by ';') over named items: numbers, text, dates plus or minus days, + - * / and brackets.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Kingdee.BOS.Expression
{
    public class Calc
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private string _text;
        private int _pos;

        public string Formula { get; set; }

        public void AddItem(string name, object value)
        {
            _items[name.Trim()] = value;
        }

        // Null when the item is not set.
        public object GetItemValue(string name)
        {
            object value;
            return _items.TryGetValue(name.Trim(), out value) ? value : null;
        }

        public void CalcFormula()
        {
            foreach (string statement in (this.Formula ?? string.Empty).Split(';', '\n'))
            {
                int eq = statement.IndexOf('=');
                if (statement.Trim().Length == 0)
                {
                    continue;
                }
                if (eq <= 0)
                {
                    throw new FormatException("Formula statement without an assignment: " + statement);
                }
                _text = statement.Substring(eq + 1);
                _pos = 0;
                object value = this.Sum();
                this.SkipBlanks();
                if (_pos < _text.Length)
                {
                    throw new FormatException("Unexpected text in formula: " + _text.Substring(_pos));
                }
                _items[statement.Substring(0, eq).Trim().Trim('[', ']')] = value;
            }
        }

        private object Sum()
        {
            object left = this.Product();
            while (true)
            {
                this.SkipBlanks();
                if (_pos >= _text.Length || (_text[_pos] != '+' && _text[_pos] != '-'))
                {
                    return left;
                }
                char op = _text[_pos++];
                object right = this.Product();
                if (op == '+' && (left is string || right is string))
                {
                    left = Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture);
                }
                else if (left is DateTime && right is DateTime && op == '-')
                {
                    left = (decimal)((DateTime)left - (DateTime)right).TotalDays;
                }
                else if (left is DateTime)
                {
                    double days = (double)ToNumber(right);
                    left = ((DateTime)left).AddDays(op == '+' ? days : -days);
                }
                else
                {
                    left = op == '+' ? ToNumber(left) + ToNumber(right) : ToNumber(left) - ToNumber(right);
                }
            }
        }

        private object Product()
        {
            object left = this.Unary();
            while (true)
            {
                this.SkipBlanks();
                if (_pos >= _text.Length || (_text[_pos] != '*' && _text[_pos] != '/'))
                {
                    return left;
                }
                char op = _text[_pos++];
                decimal right = ToNumber(this.Unary());
                left = op == '*' ? ToNumber(left) * right : ToNumber(left) / right;
            }
        }

        private object Unary()
        {
            this.SkipBlanks();
            if (_pos < _text.Length && _text[_pos] == '-')
            {
                _pos++;
                return -ToNumber(this.Unary());
            }
            if (_pos < _text.Length && _text[_pos] == '+')
            {
                _pos++;
                return this.Unary();
            }
            return this.Operand();
        }

        private object Operand()
        {
            this.SkipBlanks();
            if (_pos >= _text.Length)
            {
                throw new FormatException("Formula ends early.");
            }
            char c = _text[_pos];
            if (c == '(')
            {
                _pos++;
                object value = this.Sum();
                this.SkipBlanks();
                if (_pos >= _text.Length || _text[_pos] != ')')
                {
                    throw new FormatException("Missing ')' in formula.");
                }
                _pos++;
                return value;
            }
            if (c == '\'' || c == '"')
            {
                int end = _text.IndexOf(c, _pos + 1);
                if (end < 0)
                {
                    throw new FormatException("Unclosed text in formula.");
                }
                string text = _text.Substring(_pos + 1, end - _pos - 1);
                _pos = end + 1;
                return text;
            }
            int start = _pos;
            if (char.IsDigit(c) || c == '.')
            {
                while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                {
                    _pos++;
                }
                return decimal.Parse(_text.Substring(start, _pos - start), CultureInfo.InvariantCulture);
            }
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_' || _text[_pos] == '[' || _text[_pos] == ']'))
            {
                _pos++;
            }
            if (_pos == start)
            {
                throw new FormatException("Unexpected '" + c + "' in formula.");
            }
            string name = _text.Substring(start, _pos - start).Trim('[', ']');
            object item;
            if (!_items.TryGetValue(name, out item))
            {
                throw new FormatException("Unknown item in formula: " + name);
            }
            return item;
        }

        private void SkipBlanks()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
            {
                _pos++;
            }
        }

        private static decimal ToNumber(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return 0m;
            }
            string text = value as string;
            if (text != null)
            {
                decimal parsed;
                return decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out parsed) ? parsed : 0m;
            }
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }
    }
}
