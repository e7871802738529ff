/*
 * Models an outcome as one of two nested sealed kinds. The private constructor keeps other
 * subclasses out, so every result is a Success or a Failure. Both kinds answer both getters, with
 * default(T) or null for the side they lack, so callers test IsSuccess or the type before reading
 * a value.
 */
using System;

namespace IXVEVO.Jarvis.DataCollection
{
    /// <summary>
    /// The outcome of one data collection operation: a Success with its value or a Failure with
    /// its error.
    /// </summary>
    public abstract class ResultType<T>
    {
        ResultType()
        {
        }

        public bool IsSuccess => this is Success;

        public abstract T GetSuccessValue();

        public abstract Exception GetErrorValue();

        public sealed class Success : ResultType<T>
        {
            readonly T _value;

            public Success(T value)
            {
                _value = value;
            }

            public override T GetSuccessValue() => _value;

            public override Exception GetErrorValue() => null;

            public override string ToString() => $"Success({_value})";
        }

        public sealed class Failure : ResultType<T>
        {
            readonly Exception _error;

            public Failure(Exception error)
            {
                _error = error;
            }

            public override T GetSuccessValue() => default(T);

            public override Exception GetErrorValue() => _error;

            public override string ToString() => $"Failure({_error?.Message})";
        }
    }
}
