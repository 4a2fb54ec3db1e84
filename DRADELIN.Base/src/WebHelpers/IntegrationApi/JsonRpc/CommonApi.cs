/*
 * Keeps a registry of JSON-RPC handlers keyed by API version string and method name, and runs
 * requests through it. RegProc records the input type, output type, handler class and handler
 * method name, and ProcessRequest uses that record. It deserializes the request's "Parameters"
 * into the input type, creates the handler class, calls the method by reflection and wraps the
 * return value in CommonResponse of the output type. Validation lists are registered in a parallel
 * map. CheckTotalRegistration compares the two maps and throws if their versions or method names
 * differ.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Reflection;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc
{
    public class CommonApi
    {
        static CommonApi _instance;
        /// <summary>
        /// Created lazily on first access, and the private constructor leaves this property as the
        /// only way to get an instance.
        /// </summary>
        public static CommonApi Instance => _instance ?? (_instance = new CommonApi());
        /// <summary>
        /// Tuple items are the parameter type, the response type used for CommonResponse&lt;&gt;,
        /// the handler class and the handler method name.
        /// </summary>
        Dictionary<string, Dictionary<string, Tuple<Type,Type, Type, string>>> Processors { get; } = new Dictionary<string, Dictionary<string, Tuple<Type,Type, Type, string>>>();
        /// <summary>
        /// A null list is a deliberate entry (see RegVoidVals) that still counts as registered when
        /// the maps are compared.
        /// </summary>
        Dictionary<string, Dictionary<string, List<Tuple<string, string, Type>>>> ValidationProcessors { get; } = new Dictionary<string, Dictionary<string, List<Tuple<string, string, Type>>>>();
        private CommonApi() { }

        public JsonSerializerSettings SerializationSettings => Config.JsonDateFormatSettings;

        /// <summary>
        /// An unknown version yields UnsupportedApiVersion, while a known version with an unknown
        /// method yields InvalidMethod.
        /// </summary>
        public Tuple<Type, Type, Type, string> GetProcessor(string apiVersion, string method)
        {
            if (!Processors.ContainsKey(apiVersion))
                throw new InteractionApiException(ErrorCodes.UnsupportedApiVersion);

            var processors = Processors[apiVersion];
            if (!processors.ContainsKey(method))
                throw new InteractionApiException(ErrorCodes.InvalidMethod);

            return processors[method];
        }

        public CommonResponse ProcessRequest(JObject requestObject, string apiVersion, string method, Tortalor.Aquilon2.Core.User currentUser, string moduleId)
        {
            var processor = GetProcessor(apiVersion, method);

            object parameters = null;
            // When TryCallDefault reports failure, the exception raised while reading or
            // converting "Parameters" becomes the inner exception of a deserialization error.
            if (!ExceptionsEater.TryCallDefault(() =>
            {
                var parametersToken = requestObject["Parameters"];
                parameters = parametersToken.ToObject(processor.Item1, JsonSerializer.Create(this.SerializationSettings));
            }, out Exception ex))
                throw new InteractionApiException(ErrorCodes.MethodParametersDesiarizationError, ex);

            // A JSON null for "Parameters" deserializes to null and is rejected here.
            if (parameters == null)
                throw new SimpleErrorMessageException("null == parameters");
            // A new handler object is created per request, so the handler class needs a public
            // parameterless constructor.
            var apiClass = Activator.CreateInstance(processor.Item3);
            // Only a public method taking exactly one parameter of the registered input type
            // matches.
            var methodInfo = processor.Item3.GetMethod(processor.Item4, new Type[] { processor.Item1 });
            if(methodInfo==null)
                throw new SimpleErrorMessageException("вызываемый метод NULL: "+ processor.Item4);

            object result = null;
            try
            {
                // User and module are set on the parameters before the call so the handler can
                // read them from its argument.
                if (parameters is ICurrentUser cu)
                {
                    cu.CurrentUser = currentUser;
                    cu.ModuleId = moduleId;
                }

                result = methodInfo.Invoke(apiClass, new[] { parameters });
            }
            catch (TargetInvocationException invocationException)
            {
                if (invocationException.InnerException == null)
                    throw;
                // Rethrows the handler's own exception with its original stack trace instead of
                // the reflection wrapper.
                ExceptionDispatchInfo.Capture(invocationException.InnerException).Throw();
            }

            // For RegProc<FooIn, FooOut, FooApi>(2, "getFoo", "GetFoo"), this builds
            // CommonResponse<FooOut>. The response is returned even when the handler returned
            // null, in which case Result is left unset.
            var commonResult = (CommonResponse) Activator.CreateInstance(typeof(CommonResponse<>).MakeGenericType(processor.Item2));
            if(result!=null)
                ReflectionUtils.SetPrivateFieldOrProperty(commonResult, "Result", result);

            return commonResult;
        }

        private void RegisterProcessor(string apiVersion, string method, Tuple<Type, Type, Type, string> processorData)
        {
            if (!Processors.ContainsKey(apiVersion))
                Processors[apiVersion] = new Dictionary<string, Tuple<Type, Type, Type, string>>();
            // Registering the same version and method again replaces the earlier entry.
            Processors[apiVersion][method] = processorData;
        }

        public static void RegProc<TInput, TOutput, TClass>(int apiVersion, string apiMethodName, string functionName)
        {
            var processorType = new Tuple<Type, Type, Type, string>(typeof(TInput), typeof(TOutput), typeof(TClass), functionName);
            // The int version is stored as its string form, so a request for version 2 must pass
            // "2".
            Instance.RegisterProcessor(apiVersion.ToString(), apiMethodName, processorType);
        }

        public List<Tuple<string, string, Type>> GetValidationProcessor(string apiVersion, string method)
        {
            if (!ValidationProcessors.ContainsKey(apiVersion))
                throw new InteractionApiException(ErrorCodes.UnsupportedApiVersion);

            var processors = ValidationProcessors[apiVersion];
            if (!processors.ContainsKey(method))
                throw new InteractionApiException(ErrorCodes.InvalidMethod);

            return processors[method];
        }

        private void RegisterValidationProcessors(string apiVersion, string method, List<Tuple<string, string, Type>> validations)
        {
            if (!ValidationProcessors.ContainsKey(apiVersion))
                ValidationProcessors[apiVersion] = new Dictionary<string, List<Tuple<string, string, Type>>>();
            ValidationProcessors[apiVersion][method] = validations;
        }

        public static void RegVals(int apiVersion, string apiMethodName, List<Tuple<string, string, Type>> validations)
        {
            // An empty list registers nothing, so the method will show as missing in
            // CheckTotalRegistration.
            if (validations.Count > 0)
            {
                Instance.RegisterValidationProcessors(apiVersion.ToString(), apiMethodName, validations);

                // Each validation is also registered under its own name (Item1) with a one-element
                // list. For "doX" with validations named "checkA" and "checkB", the keys are doX,
                // checkA and checkB.
                foreach (var validation in validations)
                {
                    Instance.RegisterValidationProcessors(apiVersion.ToString(), validation.Item1, new List<Tuple<string, string, Type>>{validation});
                }
            }
        }

        //Специально для тех методов, которым не нужны функции валидации, но мы хотим зарегистрировать, что они
        //игнорируют валидацию принципиально
        public static void RegVoidVals(int apiVersion, List<string> apiMethodNames)
        {
            // Stores null lists, which mark these methods as registered without validations.
            foreach (var apiMethodName in apiMethodNames)
                Instance.RegisterValidationProcessors(apiVersion.ToString(), apiMethodName, null);
        }

        //При запуске сервера делаем сравнение списков методов между валидациями и реализациями.
        //Невозможно представить плохой реализации, но забытой валидации.
        public void CheckTotalRegistration()
        {
            var builder = new StringBuilder();

            // Version-level differences are reported first, and method-level comparison only
            // covers versions present in both maps.
            var excessVersions = ValidationProcessors.Keys.Except(Processors.Keys).ToList();
            var missingVersions = Processors.Keys.Except(ValidationProcessors.Keys).ToList();

            if (excessVersions.Count > 0)
                builder.AppendLine($"Лишние версии в ValidationProcessors: {string.Join(", ", excessVersions)}");
            if (missingVersions.Count > 0)
                builder.AppendLine($"Отсутствуют версии в ValidationProcessors: {string.Join(", ", missingVersions)}");

            foreach (var version in Processors.Keys.Intersect(ValidationProcessors.Keys))
            {
                var processors = new HashSet<string>(Processors[version].Keys);
                var validations = new HashSet<string>(ValidationProcessors[version].Keys);

                // For version "1" with processors {a, b} and validations {a, c}, "c" is reported
                // as excess and "b" as missing.
                var excessMethods = validations.Except(processors).ToList();
                var missingMethods = processors.Except(validations).ToList();

                if (excessMethods.Count > 0 || missingMethods.Count > 0)
                {
                    builder.AppendLine($"Версия: {version}");
                    if (excessMethods.Count > 0)
                        builder.AppendLine($"Лишние методы в ValidationProcessors: {string.Join(", ", excessMethods)}");
                    if (missingMethods.Count > 0)
                        builder.AppendLine($"Отсутствуют методы в ValidationProcessors: {string.Join(", ", missingMethods)}");
                    builder.AppendLine();
                }
            }

            // TrimEnd drops the blank line appended after the last version block. An empty result
            // means both maps match, and anything else is thrown as one combined message.
            var result = builder.ToString().TrimEnd();
            if (!string.IsNullOrEmpty(result))
                throw new Exception(result);
        }
    }
}
