using System;
using System.Globalization;

namespace Assets.Scripts.Abilities.Simple_Attributes
{
    // Evaluates an upgrade formula once its {BASE} and {LEVEL} parameters were replaced by numbers (AttributeFormulas):
    // numbers (also 1E-05), + - * / % ^, unary signs, parentheses and the functions min, max, pow, abs, floor, ceil, round and sqrt.
    public class ExpressionParser
    {
        private string _expression;
        private int _position;

        public float Evaluate(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                throw new ArgumentException("Empty expression");
            }

            _expression = expression;
            _position = 0;
            var result = ParseSum();
            SkipWhiteSpace();
            if (_position < _expression.Length)
            {
                throw new FormatException(string.Format("Unexpected '{0}' at {1} in '{2}'", _expression[_position], _position, _expression));
            }

            return (float) result;
        }

        private double ParseSum()
        {
            var value = ParseProduct();
            while (true)
            {
                if (TryConsume('+'))
                {
                    value += ParseProduct();
                }
                else if (TryConsume('-'))
                {
                    value -= ParseProduct();
                }
                else
                {
                    return value;
                }
            }
        }

        private double ParseProduct()
        {
            var value = ParsePower();
            while (true)
            {
                if (TryConsume('*'))
                {
                    value *= ParsePower();
                }
                else if (TryConsume('/'))
                {
                    value /= ParsePower();
                }
                else if (TryConsume('%'))
                {
                    value %= ParsePower();
                }
                else
                {
                    return value;
                }
            }
        }

        private double ParsePower()
        {
            var value = ParseUnary();
            return TryConsume('^') ? Math.Pow(value, ParsePower()) : value;
        }

        private double ParseUnary()
        {
            if (TryConsume('-'))
            {
                return -ParseUnary();
            }

            return TryConsume('+') ? ParseUnary() : ParsePrimary();
        }

        private double ParsePrimary()
        {
            SkipWhiteSpace();
            if (TryConsume('('))
            {
                var value = ParseSum();
                Expect(')');
                return value;
            }

            var start = _position;
            if (_position < _expression.Length && char.IsLetter(_expression[_position]))
            {
                while (_position < _expression.Length && char.IsLetterOrDigit(_expression[_position]))
                {
                    _position++;
                }

                return ParseFunction(_expression.Substring(start, _position - start).ToLowerInvariant());
            }

            while (_position < _expression.Length && (char.IsDigit(_expression[_position]) || _expression[_position] == '.'))
            {
                _position++;
            }

            // an exponent, as a number printed by float.ToString can have (1E-05)
            if (_position > start && _position < _expression.Length && (_expression[_position] == 'e' || _expression[_position] == 'E'))
            {
                var exponent = _position + 1;
                if (exponent < _expression.Length && (_expression[exponent] == '+' || _expression[exponent] == '-'))
                {
                    exponent++;
                }

                if (exponent < _expression.Length && char.IsDigit(_expression[exponent]))
                {
                    _position = exponent;
                    while (_position < _expression.Length && char.IsDigit(_expression[_position]))
                    {
                        _position++;
                    }
                }
            }

            double number;
            if (start == _position || !double.TryParse(_expression.Substring(start, _position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException(string.Format("Expected a number at {0} in '{1}'", start, _expression));
            }

            return number;
        }

        private double ParseFunction(string name)
        {
            Expect('(');
            var first = ParseSum();
            var second = TryConsume(',') ? ParseSum() : double.NaN;
            Expect(')');
            switch (name)
            {
                case "min": return Math.Min(first, second);
                case "max": return Math.Max(first, second);
                case "pow": return Math.Pow(first, second);
                case "abs": return Math.Abs(first);
                case "floor": return Math.Floor(first);
                case "ceil": return Math.Ceiling(first);
                case "round": return Math.Round(first, MidpointRounding.AwayFromZero);
                case "sqrt": return Math.Sqrt(first);
                default: throw new FormatException(string.Format("Unknown function '{0}' in '{1}'", name, _expression));
            }
        }

        private bool TryConsume(char character)
        {
            SkipWhiteSpace();
            if (_position < _expression.Length && _expression[_position] == character)
            {
                _position++;
                return true;
            }

            return false;
        }

        private void Expect(char character)
        {
            if (!TryConsume(character))
            {
                throw new FormatException(string.Format("Expected '{0}' at {1} in '{2}'", character, _position, _expression));
            }
        }

        private void SkipWhiteSpace()
        {
            while (_position < _expression.Length && char.IsWhiteSpace(_expression[_position]))
            {
                _position++;
            }
        }
    }
}
