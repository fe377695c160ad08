using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Alligator
{
    /// <summary>
    /// Binds the types named in a binary model set or series file. Only the types such files are
    /// made of are let through: this library's, Accord's, and the framework's primitives, strings,
    /// dates, arrays and generic collections of them. Any other type is refused, so that the file
    /// cannot make the formatter create it.
    /// </summary>
    internal sealed class ModelBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !Allowed(type)) throw new SerializationException("Type not allowed in a model file: " + typeName);
            return type;
        }

        static bool Allowed(Type type)
        {
            if (type.IsArray) return Allowed(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return Allowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(Allowed);
            string assembly = type.Assembly.GetName().Name;
            if (assembly == typeof(ModelBinder).Assembly.GetName().Name || assembly.StartsWith("Accord")) return true;
            return type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal)
                || type.Namespace == "System.Collections.Generic" || type.Namespace == "System.Collections.ObjectModel";
        }
    }
}
