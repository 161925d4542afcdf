/*
 * Copies same-named properties between objects with Mapster. MapTo uses the global settings, while
 * MapToNullSubstitute fills a fresh T through a private config that skips null source values.
 */
using Mapster;

namespace BelteLin.Core
{
    /// <summary>
    /// 对象映射（基于Mapster）
    /// </summary>
    public static class AutoMapperHelper
    {
        /// <summary>
        /// Built once and shared by every MapToNullSubstitute call.
        /// </summary>
        private static readonly TypeAdapterConfig NullSubstituteConfig = CreateNullSubstituteConfig();

        /// <summary>
        /// 映射为新的T对象，同名属性赋值
        /// </summary>
        public static T MapTo<T>(this object source)
        {
            return source.Adapt<T>();
        }

        /// <summary>
        /// 映射为新的T对象，源对象中为null的属性保留T的初始值
        /// </summary>
        public static T MapToNullSubstitute<T>(object source) where T : new()
        {
            // Example: a source Remark of null leaves the new T's Remark at its initializer value,
            // such as "initial".
            return (T)source.Adapt(new T(), source.GetType(), typeof(T), NullSubstituteConfig);
        }

        private static TypeAdapterConfig CreateNullSubstituteConfig()
        {
            var config = new TypeAdapterConfig();
            config.Default.IgnoreNullValues(true);
            return config;
        }
    }
}
