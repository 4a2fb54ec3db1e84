using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Serialization;

namespace XmlSerializerPlus.Core.Transformers
{
    /// <summary>
    /// Represents a transformer that generates proxy classes on the fly
    /// as target type, so that TransformToTarget(..) method 
    /// will return a compiled proxy transfer object.
    /// </summary>
    /// <remarks>
    /// The only restriction that ProxyTransformer has is that you cannot mix
    /// two transformer instances for the different serializer settings.
    /// </remarks>
    internal sealed class ProxyTransformer : ITransformer
    {
        /// <summary>
        /// Defines the suffix of the proxy type.
        /// </summary>
        private const string PROXY_TYPE_SUFFIX = "Generated";

        /// <summary>
        /// Store for the context of the type for which the transformer has been created.
        /// </summary>
        private ContextBase ctx = null;
        /// <summary>
        /// Store for the proxy type that has been built into the dynamic
        /// assembly and module.
        /// </summary>
        private Type proxyType = null;
        /// <summary>
        /// Store for the serializer settings that support this instance.
        /// </summary>
        private SerializerSettings settings;
        /// <summary>
        /// Store for the cached transformers chains for each serializable member.
        /// </summary>
        private Dictionary<TypeMemberWorker, TransformerChain> chains = new Dictionary<TypeMemberWorker, TransformerChain>();
        /// <summary>
        /// Store for the mapped worker to field for quick retrieval.
        /// </summary>
        private Dictionary<TypeMemberWorker, FieldInfo> workersToFields = new Dictionary<TypeMemberWorker, FieldInfo>();

        /// <summary>
        /// Store for the assembly builder that emits the dynamic assembly 
        /// with which proxy types are created.
        /// </summary>
        private static AssemblyBuilder assmBuilder = null;
        /// <summary>
        /// Store for the module builder that emits the module into the dynamic
        /// assembly with which the proxy types are created.
        /// </summary>
        private static ModuleBuilder moduleBuilder = null;
        /// <summary>
        /// Store for the proxy types suitable for the different source types passed
        /// to the constructor.
        /// </summary>
        private static Dictionary<Type, Type> proxiesCache = new Dictionary<Type, Type>();
        /// <summary>
        /// Resident counter that helps to create unique type names.
        /// </summary>
        private static int counter = 0;
        /// <summary>
        /// Resident object that helps to serialize the access to the
        /// resident counter defined above.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// Static constructor.
        /// </summary>
        static ProxyTransformer()
        {
            // All proxy types live in one run-only dynamic assembly and module, created once per
            // AppDomain, so type names must be unique across every ProxyTransformer instance.
            assmBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("XSP.NET.Proxies"), AssemblyBuilderAccess.Run);
            moduleBuilder = assmBuilder.DefineDynamicModule("SingleModule");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ctx">The source type context for which to create a proxy.</param>
        /// <param name="settings">The settings that govern the context of this transformer.</param>
        public ProxyTransformer(ContextBase ctx, SerializerSettings settings)
        {
            // Both fields must be set before BuildProxyType runs, since it reads ctx.MemberType
            // and settings.
            this.ctx = ctx;
            this.settings = settings;
            this.proxyType = BuildProxyType();
        }

        /// <summary>
        /// Builds the proxy type for the source type in the context passed to
        /// the constructor and integrates all members into the proper nested 
        /// transformer chains.
        /// </summary>
        internal Type BuildProxyType()
        {
            // The whole build runs under the cache lock, so two transformers for the same source
            // type cannot both define a type with the same name; DefineType would throw on the
            // duplicate.
            lock (proxiesCache)
            {
                SetCustomAttrsDelegate setCustomAttrs = null;
                Type resultingType = null;
                TypeBuilder typeBuilder = null;

                // Check whether from the previous transformers there 
                // exists the type that we might reuse;
                // otherwise -- define a new type.
                if (proxiesCache.ContainsKey(ctx.MemberType))
                    resultingType = proxiesCache[ctx.MemberType];
                // A cached proxy skips type emission, but member chains and field mappings are
                // still built below, because they belong to this instance and not to the shared
                // type.
                if (resultingType == null)
                {
                    // Non-tuple names come from the source type's short name; a name already
                    // taken in the one module gets a counter appended.
                    typeBuilder = moduleBuilder.DefineType(GenerateProxyName(), TypeAttributes.Public);
                    // XmlSerializer needs a public parameterless constructor to create the proxy
                    // while deserializing.
                    typeBuilder.DefineDefaultConstructor(MethodAttributes.Public);
                    string origTypeName = ctx.MemberType.Name;
                    // The delegate lets CopyCustomAttributes emit onto either a TypeBuilder or a
                    // FieldBuilder without knowing which one it has.
                    setCustomAttrs = (attrBuilder) => { typeBuilder.SetCustomAttribute(attrBuilder); };
                    CopyCustomAttributes(origTypeName, setCustomAttrs, ctx.AttributeDefinitions);
                }


                // Create the transformer chains that correspond to the certain
                // type members.
                Dictionary<TypeMemberWorker, TransformerChain> memberChains = new Dictionary<TypeMemberWorker, TransformerChain>();
                // A cached proxy's fields were shaped by the settings of whichever transformer
                // built it first, so mixing settings across instances can leave fields whose types
                // no longer match these chains.
                foreach (var info in settings.GetSerializableMembers(ctx.MemberType))
                {
                    var worker = TypeMemberWorker.CreateWorker(info);
                    var nestedContext = worker.CreateContext();
                    var nestedChain = new TransformerChain(nestedContext, settings);
                    memberChains.Add(worker, nestedChain);

                    // Add the new type field for the type only in 
                    // case of the type isn't assigned.
                    if (resultingType == null)
                    {
                        // The field takes the member's name and the chain's final type, so
                        // XmlSerializer sees an already transformed type; the lookup by
                        // worker.Name below depends on this naming.
                        var fieldBuilder = typeBuilder.DefineField(info.Name, nestedChain.GetFinalType(), FieldAttributes.Public);
                        // Every loop pass replaces the delegate, so each captured fieldBuilder
                        // receives only its own member's attributes.
                        setCustomAttrs = (attrBuilder) => { fieldBuilder.SetCustomAttribute(attrBuilder); };
                        CopyCustomAttributes(info.Name, setCustomAttrs, nestedContext.AttributeDefinitions);
                    }
                    // Otherwise there's no need to spend time on 
                    // custom attributes.
                }

                // Update the resulting type.
                if (resultingType == null)
                    resultingType = typeBuilder.CreateType();

                // The field mapping runs after CreateType, because FieldBuilder instances cannot
                // be used for reflection reads and writes on the finished type.
                foreach (TypeMemberWorker worker in memberChains.Keys)
                {
                    // GetField returns null if a cached proxy has no field with this name; the
                    // null would only show up later in LoadProxyObject.
                    FieldInfo fi = resultingType.GetField(worker.Name);
                    workersToFields.Add(worker, fi);
                    this.chains.Add(worker, memberChains[worker]);
                }
                    

                // The guard keeps a reused type from being added twice, because Dictionary.Add
                // throws on a duplicate key.
                if (!proxiesCache.ContainsKey(ctx.MemberType))
                    proxiesCache.Add(ctx.MemberType, resultingType);

                return resultingType;
            }
        }

        /// <summary>
        /// Generates new type name for the builder so that
        /// types of the different source types don't collide.
        /// </summary>
        /// <returns>New proxy type name.</returns>
        /// <remarks>
        /// Tuple type names are messy, so for tuples we create a new unique type name
        /// that has 'Generated' as first part and the remaining part is a counter.
        /// Actually this method is not safe, because it relies on the source assembly 
        /// not to have the type names that correspond to these patterns.
        /// </remarks>
        private string GenerateProxyName()
        {
            // The counter is shared by all instances; the lock keeps two tuple proxies from
            // getting the same number, e.g. "Generated0" then "Generated1".
            lock (syncRoot)
            {
                if (typeof(ITuple).IsAssignableFrom(ctx.MemberType))
                {
                    // Tuple type names hold generic arguments and punctuation, so a counter gives
                    // them a unique, valid name.
                    return PROXY_TYPE_SUFFIX + counter++;
                }
                else
                {
                    // Characters that mark nesting, namespaces or spaces are flattened to
                    // underscores, e.g. "Outer+Inner" becomes "Outer_Inner".
                    string name = (ctx.MemberType.Name
                        .Replace('+', '_')
                        .Replace('.', '_')
                        .Replace(' ', '_'));
                    // Closed generics of one definition and same-named types share a short name.
                    string uniqueName = name;
                    while (moduleBuilder.GetType(uniqueName) != null)
                        uniqueName = name + "_" + PROXY_TYPE_SUFFIX + counter++;
                    return uniqueName;
                }
            }
        }

        /// <summary>
        /// Copies the custom attributes of the original type to the
        /// generated using the builder delegate for emitting.
        /// </summary>
        private void CopyCustomAttributes(string origTypeName, SetCustomAttrsDelegate dlg, IEnumerable<CustomAttributeData> attrs)
        {
            // Each attribute is rebuilt from its CustomAttributeData: same constructor,
            // constructor args and named field/property args.
            bool isXmlElementSpecified = false;
            foreach (var origAttr in attrs)
            {
                List<PropertyInfo> namedPropInfos = new List<PropertyInfo>();
                List<object> namedPropValues = new List<object>();
                List<FieldInfo> namedFieldInfos = new List<FieldInfo>();
                List<object> namedFieldValues = new List<object>();
                List<object> constructorValues = new List<object>();
                foreach (var ctorArg in origAttr.ConstructorArguments)
                    constructorValues.Add(ctorArg.Value);
                foreach (var namedArg in origAttr.NamedArguments)
                {
                    // CustomAttributeBuilder keeps named fields and named properties in separate
                    // parallel arrays, so each value has to stay at the same index as its member.
                    if (namedArg.MemberInfo is FieldInfo)
                    {
                        namedFieldValues.Add(namedArg.TypedValue.Value);
                        namedFieldInfos.Add(namedArg.MemberInfo as FieldInfo);
                    }
                    else if (namedArg.MemberInfo is PropertyInfo)
                    {
                        namedPropValues.Add(namedArg.TypedValue.Value);
                        namedPropInfos.Add(namedArg.MemberInfo as PropertyInfo);
                    }
                }
                if (origAttr.Constructor.DeclaringType == typeof(XmlElementAttribute))
                    isXmlElementSpecified = true;

                var attrBuilder = new CustomAttributeBuilder(
                        origAttr.Constructor,
                        constructorValues.ToArray(),
                        namedPropInfos.ToArray(),
                        namedPropValues.ToArray(),
                        namedFieldInfos.ToArray(),
                        namedFieldValues.ToArray()
                    );

                // Attributes are re-emitted unchanged, so XML naming and ordering attributes from
                // the original member apply to the proxy member too.
                dlg(attrBuilder);
            }
        }

        /// <summary>
        /// Loads the original object to proxy object using the
        /// nested trasformers' chain.
        /// </summary>
        /// <param name="srcObj">The original object.</param>
        /// <param name="proxyObj">The transferring object.</param>
        /// <returns>The transferring object after it has been loaded 
        /// with the source object.</returns>
        public object LoadProxyObject(object srcObj, object proxyObj)
        {
            // A null source gives null, and nothing is written into proxyObj.
            if (srcObj != null)
            {
                foreach (var worker in workersToFields.Keys)
                {
                    // Each field gets the member's value after it passes through that member's
                    // chain; nested proxies and arrays are produced here.
                    workersToFields[worker].SetValue(
                        proxyObj,
                        chains[worker].GetFinalValue(worker.GetValue(srcObj))
                    );
                }

                return proxyObj;
            }
            else
                return null;
        }

        /// <summary>
        /// Loads the proxy object to the original object using the
        /// nested trasformers' chain.
        /// </summary>
        /// <param name="srcObj">The original object.</param>
        /// <param name="proxyObj">The transferring object.</param>
        /// <returns>The original object after it has been loaded 
        /// with the transferring object.</returns>
        public object LoadSrcObject(object srcObj, object proxyObj)
        {
            // A null proxy gives null, and srcObj is left as it is; otherwise srcObj must be a
            // live instance, because its members are written in place.
            if (proxyObj != null)
            {
                foreach (var worker in workersToFields.Keys)
                {
                    // GetInitialValue turns each proxy field back into the original member type
                    // before it is assigned.
                    worker.SetValue(
                        srcObj,
                        chains[worker].GetInitialValue(workersToFields[worker].GetValue(proxyObj))
                    );
                }

                return srcObj;
            }
            else
                return null;
        }

        #region ITransformer Members

        /// <summary>
        /// original type.
        /// </summary>
        public Type SourceType
        {
            get { return ctx.MemberType; }
        }

        /// <summary>
        /// Defines the Type of the property after it 
        /// has been transformed using the strategy
        /// in this transformer.
        /// </summary>
        public Type TargetType
        {
            get { return proxyType; }
        }

        /// <summary>
        /// Executes copying the object to targetValue object of the Type TargetType.
        /// </summary>
        /// <param name="sourceValue">A value of the Type SourceType that is to be
        /// transformed.</param>
        /// <param name="targetValue">A value of the Type TargetType that was 
        /// (can be) transformed before [targetValue != null]. May be null only 
        /// if sourceValue is null as well.</param>
        /// <returns>A value of TargetType that is (should be) actually transformed
        /// from sourceValue and therefore TargetType of sourceValue is not changeable.</returns>
        public object TransformToTarget(object sourceValue, object targetValue)
        {
            return LoadProxyObject(sourceValue, targetValue);
        }

        /// <summary>
        /// Executes copying the contents of the targetValue object parameter
        /// to the sourceValue SourceType object.
        /// </summary>
        /// <param name="sourceValue">A value of the Type SourceType that was 
        /// (can be) transformed before [sourceValue != null]. May be null only 
        /// if targetValue is null as well.</param>
        /// <param name="targetValue">A value of the Type TargetType that is
        /// to be rolled back and transformed to type TargetType.</param>
        /// <returns>A value of SourceType that is (should be) actually transformed
        /// from targetValue and therefore TargetType of sourceValue is not changeable.</returns>
        public object TransformToSource(object sourceValue, object targetValue)
        {
            return LoadSrcObject(sourceValue, targetValue);
        }

        /// <summary>
        /// Gets whether the transformer was performed the final transformation
        /// and no roll back to the original type is possible at all or there should
        /// be performed one or more back transformations.
        /// </summary>
        public bool IsFinal
        {
            // True ends the outer chain here, since nested members are handled by their own
            // chains.
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Emits a custom attribute onto the type or field being built.
        /// </summary>
        private delegate void SetCustomAttrsDelegate(CustomAttributeBuilder attrBuilder);
    }
}
