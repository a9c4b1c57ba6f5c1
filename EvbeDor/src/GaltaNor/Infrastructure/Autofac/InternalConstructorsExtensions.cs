/*
 * Adds an Autofac registration option that lets reflection-built components be created through
 * non-public constructors.
 */
using System.Reflection;
using global::Autofac;
using global::Autofac.Builder;

namespace GaltaNor.Infrastructure.Autofac
{
    public static class InternalConstructorsExtensions
    {
        /// <summary>
        /// Lets Autofac build the type through its internal (and public) constructors.
        /// </summary>
        public static IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle> FindInternalConstructors<TLimit, TReflectionActivatorData, TStyle>(this IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle> registration)
            where TReflectionActivatorData : ReflectionActivatorData
        {
            // NonPublic also admits private and protected constructors, not only internal ones.
            // Autofac then chooses among them as usual, preferring the one with the most
            // parameters it can resolve.
            return registration.FindConstructorsWith(type => type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
        }
    }
}
