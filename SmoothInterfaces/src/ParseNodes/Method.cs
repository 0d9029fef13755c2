/*
 * Builds the parse node for one reflected service method. The constructor takes the method's
 * IntfMethodAttribute, or a fresh one, and fills defaults for category, name, Uid, action, order,
 * description and package. If the package filter does not match, it stops with Data null.
 * Otherwise it links the service and category, registers the method in the category, then builds
 * Inputs from parameters matched to IntfInputAttribute by ParameterName and Outputs from sorted
 * IntfOutputAttribute or the return type. Inconsistencies are reported as console warnings rather
 * than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using SmoothInterfaces.Attributes;

namespace SmoothInterfaces.ParseNodes
{
    public class Method : Element<IntfMethodAttribute>
    {
        private Service service;

        public Service Service
        {
            get { return service; }
            set { service = value; }
        }

        private Category category;

        public Category Category
        {
            get { return category; }
            set { category = value; }
        }

        private List<Input> inputs;

        public List<Input> Inputs
        {
            get { return inputs; }
            set { inputs = value; }
        }

        private List<Output> outputs;

        public List<Output> Outputs
        {
            get { return outputs; }
            set { outputs = value; }
        }

        private MethodInfo methodInfo;

        public MethodInfo MethodInfo
        {
            get { return methodInfo; }
            set { methodInfo = value; }
        }

        public Method(MethodInfo mi, Service srvc, Category defaultCategory,
                      Dictionary<Type, Category> catsDict, string package)
        {
            // The parent Uid and the package used for defaults come from the service, not from the
            // package argument, which only acts as a filter.
            Data = ConstructAndCorrectMethod(mi, defaultCategory, srvc.Data.Uid, srvc.Data.Package);
            if (!string.IsNullOrEmpty(package) && Data.Package != package)
            {
                // An empty package argument accepts every method. On a mismatch every other
                // property stays unset and Uid would throw, so callers have to check Data.
                Data = null;
            }
            else
            {
                // MethodInfo and Service must be assigned before ConstructInputs runs, because its
                // warnings read parent.MethodInfo.Name and parent.Service.Type.Name.
                MethodInfo = mi;

                Service = srvc;
                //if catsDict does not contain Data.Category something is wrong - revert to default category
                if (!catsDict.ContainsKey(Data.Category))
                {
                    Console.WriteLine(string.Format("Warning: Method '{0}' has a category set to '{1}'. This is not valid due to '{1}' not beeing inside the categories tree provided. Category was reset to default value '{2}'.",
                        Data.Name, Data.Category, defaultCategory.Data.GetType()));
                    Data.Category = defaultCategory.Data.GetType();
                }
                // After the reset the default category's type must itself be a key of catsDict, or
                // this indexer throws KeyNotFoundException.
                Category = catsDict[Data.Category];
                // The method registers itself here. ConstructAndCorrectMethod has already read
                // defaultCategory.Methods.Count for its default order, so this method is not
                // counted in its own number.
                Category.Methods.Add(this);
                if (string.IsNullOrEmpty(Data.Image)) Data.Image = Category.Data.DefaultWidgetsImage;

                Inputs = ConstructInputs(this, mi);

                Outputs = ConstructOutputs(this, mi);
            }
        }

        private static List<Input> ConstructInputs(Method parent, MethodInfo mi)
        {
            List<Input> mInputs = new List<Input>();

            // put all IntfInputAttributes into a dictionary (makes sense if it contains from 0 to 'n' items - i.e. 'n' should not be too high :) )
            object[] attrInputs = mi.GetCustomAttributes(typeof(IntfInputAttribute), false);
            Dictionary<string, IntfInputAttribute> dictIntfAttr = new Dictionary<string, IntfInputAttribute>();
            foreach (object attr in attrInputs)
            {
                string name = ((IntfInputAttribute)attr).ParameterName;
                if (dictIntfAttr.ContainsKey(name)) Console.WriteLine(string.Format("Warning: Function {0}.{1} has two or more IntfInputAttributes with the same ParameterName ({2}).",
                                                                    parent.Service.Type.Name, parent.MethodInfo.Name, name));
                dictIntfAttr[name] = (IntfInputAttribute)attr; // if same ParameterName exists the last one - the one defined at the bottom - will be used
            }

            // construct all Inputs (matching it to IntfInputAttribute if exists)
            ParameterInfo[] parameters = mi.GetParameters();
            bool allIntfInputsWereFound = true;
            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo pi = parameters[i];
                IntfInputAttribute attr = null;
                if (dictIntfAttr.ContainsKey(pi.Name))
                {
                    attr = dictIntfAttr[pi.Name];
                    // Matched entries are removed, so whatever remains after the loop names no
                    // real parameter and triggers the warning below.
                    dictIntfAttr.Remove(pi.Name);
                }
                else
                {
                    allIntfInputsWereFound = false;
                }
                // Every parameter gets an Input in declaration order, with a null attribute when
                // none matched, and its index equals its parameter position.
                Input input = new Input(parent, pi, attr, mInputs.Count);
                mInputs.Add(input);
            }
            if (dictIntfAttr.Count > 0) Console.WriteLine(string.Format("Warning: Function {0}.{1} has one or more IntfInputAttributes set with ParameterName that is not found among function parameters.",
                                                        parent.Service.Type.Name, parent.MethodInfo.Name));
            if (!allIntfInputsWereFound) Console.WriteLine(string.Format("Warning: Function {0}.{1} has one or more parameters which are not defined with IntfInputAttribute. This is not considered a good practice!",
                                                            parent.Service.Type.Name, parent.MethodInfo.Name));

            return mInputs;
        }

        private static List<Output> ConstructOutputs(Method parent, MethodInfo mi)
        {
            List<Output> mOutputs = new List<Output>();

            // get IntfOutputAttributes and construct all Outputs
            object[] attrOutputs = mi.GetCustomAttributes(typeof(IntfOutputAttribute), false);
            SortOutputAttributesUnambiguous(attrOutputs);
            // The return type is used only when there are no output attributes. Any attributes
            // replace it, and a void method without attributes gets an empty list. Output indexes
            // follow the sorted attribute order.
            if (attrOutputs.Length == 0 && mi.ReturnType != typeof(void))
                mOutputs.Add(new Output(parent, mi.ReturnType, null, mOutputs.Count));
            else
                foreach (object attr in attrOutputs)
                {
                    mOutputs.Add(new Output(parent, null, (IntfOutputAttribute)attr, mOutputs.Count));
                }

            return mOutputs;
        }

        /// <summary>
        /// Sorts in place by Order, then Uid, Variable and Name, each compared only when both
        /// values are non-null. Two attributes with Order 1 and Uids "b" and "a" end up "a" first.
        /// Full ties come back as 0, and Array.Sort is unstable.
        /// </summary>
        private static void SortOutputAttributesUnambiguous(object[] outputAttributes)
        {
            Array.Sort(outputAttributes, delegate (object o1, object o2)
            {
                IntfOutputAttribute attr1 = (IntfOutputAttribute)o1;
                IntfOutputAttribute attr2 = (IntfOutputAttribute)o2;
                int ret;
                ret = attr1.Order.CompareTo(attr2.Order);
                if (ret != 0) return ret;
                if (attr1.Uid != null && attr2.Uid != null)
                {
                    ret = attr1.Uid.CompareTo(attr2.Uid);
                    if (ret != 0) return ret;
                }
                if (attr1.Variable != null && attr2.Variable != null)
                {
                    ret = attr1.Variable.CompareTo(attr2.Variable);
                    if (ret != 0) return ret;
                }
                if (attr1.Name != null && attr2.Name != null)
                {
                    ret = attr1.Name.CompareTo(attr2.Name);
                    if (ret != 0) return ret;
                }
                return 0;
            });
        }

        private static IntfMethodAttribute ConstructAndCorrectMethod(MethodInfo mi, Category defaultCategory, string parentUid, string package)
        {
            IntfMethodAttribute res = null;
            // Only the first IntfMethodAttribute is used; without one, a new attribute is built
            // from defaults alone.
            if (mi.GetCustomAttributes(typeof(IntfMethodAttribute), false).Length > 0)
                res = (IntfMethodAttribute)mi.GetCustomAttributes(typeof(IntfMethodAttribute), false)[0];
            else
                res = new IntfMethodAttribute();
            if (res.Category == null) res.Category = defaultCategory.Data.GetType();
            if (string.IsNullOrEmpty(res.Name)) res.Name = GetSplitedName(mi.Name, " ", true, true);
            // The default "#" + signature makes a missing Uid a "temporary_uid:" hash of the
            // service Uid plus the signature, so overloads get distinct values.
            CorrectUid(res, parentUid, '#' + mi.ToString());
            // With package "pkg" and method "GetUserName" the default action is
            // "pkg_get_user_name", since the split is lower-cased.
            if (string.IsNullOrEmpty(res.Action)) res.Action = package + '_' + GetSplitedName(mi.Name, "_");
            // Zero or negative orders are replaced by one more than the number of methods already
            // in the default category, even when the method's own category differs.
            if (!(res.Order > 0)) res.Order = defaultCategory.Methods.Count + 1;
            // Only a null description is replaced; an empty string is kept.
            if (res.Description == null) res.Description = string.Format("Automatically generated widget from function {0} in package {1}. The original function signature: {2}.", mi.Name, package, mi.ToString());
            if (string.IsNullOrEmpty(res.Package)) res.Package = package;
            return res;
        }

    }
}
