using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using WcfFlashRemoting.ServiceModel.Dispatcher;

namespace WcfFlashRemoting.ServiceModel.Description
{
    /// <summary>
    /// Lets an endpoint answer Flash Remoting clients: add it to an endpoint whose binding uses the
    /// <see cref="Configuration.AmfMessageEncodingBindingElement"/>.
    /// </summary>
    public class AmfEndpointBehavior : IEndpointBehavior
    {
        /// <summary>
        /// Adds no binding parameters.
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Does nothing: the behavior serves services, not clients.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        /// <summary>
        /// Sends every packet to one operation that calls the contract's operations body by body,
        /// and gives each contract operation a formatter for single AMF calls.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // AMF carries no action, so no contract operation matches a packet by action.
            endpointDispatcher.ContractFilter = new MatchAllMessageFilter();
            DispatchRuntime dispatchRuntime = endpointDispatcher.DispatchRuntime;
            DispatchOperation batchOperation = dispatchRuntime.UnhandledDispatchOperation;
            batchOperation.Invoker = new AmfMultipleInvoker(dispatchRuntime);
            // The packet message itself is the invoker's one input.
            batchOperation.DeserializeRequest = false;
            batchOperation.Formatter = new AmfPacketFormatter();
            foreach (DispatchOperation operation in dispatchRuntime.Operations)
            {
                OperationDescription description = endpoint.Contract.Operations.Find(operation.Name);
                operation.Formatter = new AmfOperationFormatter(
                    description.SyncMethod.GetParameters().Select(parameter => parameter.ParameterType).ToArray());
            }
        }

        /// <summary>
        /// Accepts every endpoint.
        /// </summary>
        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
