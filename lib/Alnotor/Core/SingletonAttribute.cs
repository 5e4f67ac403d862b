using System;

namespace Alnotor.Core
{
    /// <summary>
    /// Отмечает класс как единственный экземпляр службы ServiceType с именем Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SingletonAttribute : Attribute
    {
        public SingletonAttribute(Type serviceType, string name)
        {
            ServiceType = serviceType;
            Name = name;
        }

        public Type ServiceType { get; }

        public string Name { get; }
    }
}
