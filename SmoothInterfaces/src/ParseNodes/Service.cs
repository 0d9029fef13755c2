/*
 * Wraps a reflected type that carries a service attribute, completes that attribute, and gathers
 * Method nodes for the type's public methods. Every public method is taken when GenerateAllMethods
 * is set; otherwise only those marked with the method attribute are taken.
 */
using System;
using System.Collections.Generic;
using SmoothInterfaces.Attributes;

namespace SmoothInterfaces.ParseNodes {
    public class Service : Element<IntfServiceAttribute> {
        private List<Method> _Methods;
        private Type _Type;
        public List<Method> Methods { get => _Methods; set => _Methods = value; }
        public Type Type { get => _Type; set => _Type = value; }
        public Service(Type type, IntfServiceAttribute intfServiceAttrib, Dictionary<Type, Category> catsDict, Category defaultCategory, string package) :base() {
            this.Type = type;
            this.Data = ConstructAndCorrectService(intfServiceAttrib, type.Name);
            this.Methods = new List<Method>();
            foreach (System.Reflection.MethodInfo m in type.GetMethods()) {
                // GetMethods also returns inherited public methods, so GenerateAllMethods picks up
                // members such as ToString.
                if (intfServiceAttrib.GenerateAllMethods || m.GetCustomAttributes(typeof(IntfMethodAttribute), false).Length > 0) {
                    Method method = new Method(m, this, defaultCategory, catsDict, package);
                    if (method.Data != null)
                        this.Methods.Add(method);
                }
            }
        }
        /// <summary>
        /// Changes the passed attribute in place; an empty Package is set to the type's name, not
        /// to the constructor's package argument.
        /// </summary>
        private static IntfServiceAttribute ConstructAndCorrectService(IntfServiceAttribute intfServiceAttrib, string defaultPackage) {
            CorrectUid(intfServiceAttrib, "", "#default");
            if (string.IsNullOrEmpty(intfServiceAttrib.Package))
                intfServiceAttrib.Package = defaultPackage;
            return intfServiceAttrib;
        }
    }
}
