using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using WcfFlashRemoting.AmfObjects;
using WcfFlashRemoting.ServiceModel.Channels;

namespace WcfFlashRemoting.ServiceModel.Dispatcher
{
    /// <summary>
    /// Invokes the operation for multiple request messages.
    /// </summary>
    internal class AmfMultipleInvoker : IOperationInvoker
    {
        private const string SuccessSuffix = "/onResult";
        private const string FaultSuffix = "/onStatus";
        private DispatchRuntime dispatchRuntime;

        public AmfMultipleInvoker(DispatchRuntime dispatchRuntime)
        {
            this.dispatchRuntime = dispatchRuntime;
        }

        /// <summary>
        /// Returns an object array that contains the uninitialized inputs of the operation.
        /// </summary>
        /// <returns>
        /// The uninitialized inputs of the operation.
        /// </returns>
        public object[] AllocateInputs()
        {
            // The single input slot receives the whole batch of request messages as one argument.
            return new object[1];
        }

        /// <summary>
        /// Returns an object that, when synchronous operation invokers are not supported, defines an asynchronous operation.
        /// </summary>
        /// <param name="instance">The instance on which to invoke the operation.</param>
        /// <param name="inputs">The operation parameters.</param>
        /// <param name="outputs">The updated out and ref operation parameters.</param>
        /// <returns>
        /// The return value.
        /// </returns>
        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            var results = new List<AmfMessage>();
            IEnumerable<AmfMessage> inputMessages = inputs[0] as IEnumerable<AmfMessage>;
            foreach (AmfMessage msg in inputMessages)
            {
                // Only the text after the last dot of the target selects the operation, so
                // "svc.Echo" and "Echo" map the same. An unknown name throws and fails the whole
                // batch.
                DispatchOperation op = dispatchRuntime.Operations[msg.AmfBody.Target.Split('.').Last()];
                AmfMessage result = PerformOperation(instance, msg, op);
                results.Add(result);
            }

            // we're done here
            outputs = new object[0];
            // Replies stay in request order, one for each message.
            return results;
        }

        private AmfMessage PerformOperation(object instance, AmfMessage msg, DispatchOperation op)
        {
            object[] parameters = op.Invoker.AllocateInputs();
            try
            {
                // A request that cannot be deserialized becomes a contract fault for that call
                // only, and the other calls in the batch still run.
                op.Formatter.DeserializeRequest(msg, parameters);
            }
            catch
            {
                var message = new AmfMessage(msg.Version, new AmfHeader[] { }, new AmfBody(), msg.AmfVersion);
                message.AmfBody.Content = new AmfFault()
                {
                    code = "REQUEST.CONTRACT",
                    level = "error",
                    description = "Request did not conform to contract.",
                    details = null,
                    type = "Request Contract"
                };
                // The client matches replies by its response id plus /onResult or /onStatus.
                message.AmfBody.Target = msg.AmfBody.Response + FaultSuffix;
                return message;
            }
            try
            {
                var result = op.Invoker.Invoke(instance, parameters, out parameters);
                AmfMessage replyMessage = op.Formatter.SerializeReply(msg.Version, parameters, result) as AmfMessage;
                replyMessage.AmfBody.Target = msg.AmfBody.Response + SuccessSuffix;
                return replyMessage;
            }
            catch (Exception e) when (e is FaultException || (e as TargetInvocationException)?.InnerException is FaultException)
            {
                // The service method may be called by reflection, which wraps its fault.
                FaultException fe = e as FaultException ?? (FaultException)e.InnerException;
                var type = fe.GetType();
                // Walks up to FaultException or the generic FaultException<T> so that subclasses
                // of a typed fault still expose their detail.
                while (type != typeof(FaultException)
                    && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FaultException<>)))
                    type = type.BaseType;
                // Untyped FaultException is rethrown and aborts the whole batch rather than
                // becoming an AMF fault.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FaultException<>))
                {
                    AmfMessage faultMessage = new AmfMessage(msg.Version, new AmfHeader[] { }, new AmfBody(), msg.AmfVersion);
                    Type faultDetailType = type.GetGenericArguments()[0];
                    var dataContract = faultDetailType.GetCustomAttributes(typeof(DataContractAttribute), false).FirstOrDefault() as DataContractAttribute;
                    faultMessage.AmfBody.Content = new AmfFault()
                        {
                            code = fe.Code.Name,
                            level = "error",
                            description = fe.Reason.ToString(),
                            details = type.GetProperty("Detail").GetValue(fe, null),
                            type = (dataContract != null ? dataContract.Name : null)
                            ?? faultDetailType.Name,
                        };
                    faultMessage.AmfBody.Target = msg.AmfBody.Response + FaultSuffix;
                    return faultMessage;
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Returns an System.IAsyncResult that, when synchronous operation invokers are not supported, starts an asynchronous operation.
        /// </summary>
        /// <param name="instance">The instance on which to invoke the operation.</param>
        /// <param name="inputs">The operation parameters.</param>
        /// <param name="callback">The System.AsyncCallback to invoke when the operation is complete.</param>
        /// <param name="state">User-provided state data for the operation.</param>
        /// <returns>
        /// A System.IAsyncResult used to complete the asynchronous operation.
        /// </returns>
        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns an object that, when synchronous operation invokers are not supported, ends an asynchronous operation.
        /// </summary>
        /// <param name="instance">The instance on which to invoke the operation.</param>
        /// <param name="outputs">The updated out and ref operation parameters.</param>
        /// <param name="result">The System.IAsyncResult returned from the System.ServiceModel.Dispatcher.IOperationInvoker.InvokeBegin(System.Object,System.Object[],System.AsyncCallback,System.Object) method call that initiated the asynchronous operation.</param>
        /// <returns>
        /// The return value.
        /// </returns>
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets a value that indicates whether the returned instance of the System.ServiceModel.Dispatcher.IOperationInvoker class supports synchronous invocation.
        /// </summary>
        public bool IsSynchronous
        {
            get { return true; }
        }
    }
}
