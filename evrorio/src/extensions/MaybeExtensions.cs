using System;
using evrorio.annotations;

namespace evrorio.extensions
{
    public static class MaybeExtensions
    {
        /// <summary>
        /// Applies evaluator to o, or gives default(TResult) when o is null, so a chain of calls
        /// stops at the first null instead of throwing.
        /// </summary>
        [CanBeNull]
        public static TResult With<TIn, TResult>([CanBeNull] this TIn o, [NotNull] Func<TIn, TResult> evaluator)
            where TIn : class
        {
            return o == null ? default(TResult) : evaluator(o);
        }
    }
}
