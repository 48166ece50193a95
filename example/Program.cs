/*
 * Hosts a small WCF service that Flash Remoting clients call over HTTP with AMF-encoded packets.
 * The data contracts set the property names that AMF carries, and the service implements four
 * simple operations. Start builds the endpoint with the AMF encoder and behavior, then opens it.
 * Main keeps the host open until Enter is pressed.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using WcfFlashRemoting.ServiceModel.Configuration;
using WcfFlashRemoting.ServiceModel.Description;

namespace WcfFlashRemoting.Example
{
    /// <summary>
    /// A person, as a Flash client sends it.
    /// </summary>
    [DataContract]
    public class Person
    {
        /// <summary>
        /// AMF sends this property under the DataMember name "name", not "Name".
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "age")]
        public int Age { get; set; }
    }

    /// <summary>
    /// The detail of the fault that Divide throws.
    /// </summary>
    [DataContract(Name = "DivisionFault")]
    public class DivisionFault
    {
        /// <summary>
        /// The fault's detail carries the dividend back to the client as a "dividend" property.
        /// </summary>
        [DataMember(Name = "dividend")]
        public double Dividend { get; set; }
    }

    /// <summary>
    /// The example service's contract.
    /// </summary>
    [ServiceContract]
    public interface IExampleService
    {
        [OperationContract]
        double Add(double a, double b);

        [OperationContract]
        string Reverse(string text);

        [OperationContract]
        string Greet(Person person);

        [OperationContract]
        [FaultContract(typeof(DivisionFault))]
        double Divide(double dividend, double divisor);
    }

    /// <summary>
    /// The example service.
    /// </summary>
    public class ExampleService : IExampleService
    {
        public double Add(double a, double b)
        {
            return a + b;
        }

        public string Reverse(string text)
        {
            // Reverses UTF-16 code units, so "abc" becomes "cba".
            char[] characters = text.ToCharArray();
            Array.Reverse(characters);
            return new string(characters);
        }

        public string Greet(Person person)
        {
            // A person with Name "Lee" and Age 30 gives "Hello, Lee (30)".
            return string.Format("Hello, {0} ({1})", person.Name, person.Age);
        }

        public double Divide(double dividend, double divisor)
        {
            // Double division by zero would return Infinity or NaN rather than throw, so zero
            // becomes a typed fault instead; -0.0 also equals 0 here.
            if (divisor == 0)
                throw new FaultException<DivisionFault>(new DivisionFault() { Dividend = dividend },
                    new FaultReason("Division by zero"), new FaultCode("DIVIDE.ZERO"));
            return dividend / divisor;
        }
    }

    /// <summary>
    /// Hosts the example service for Flash Remoting clients.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Opens the example service on the given URL.
        /// </summary>
        /// <param name="url">The URL to listen on.</param>
        /// <returns>The open host.</returns>
        public static ServiceHost Start(string url)
        {
            ServiceHost host = new ServiceHost(typeof(ExampleService), new Uri(url));
            // The empty address places the endpoint at the base URL itself.
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IExampleService),
                new CustomBinding(new AmfMessageEncodingBindingElement(), new HttpTransportBindingElement()), string.Empty);
            // WCF applies dispatch behaviors when the host opens, so this must precede Open.
            endpoint.Behaviors.Add(new AmfEndpointBehavior());
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            // With no argument, the host listens on the loopback address.
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/example";
            ServiceHost host = Start(url);
            Console.WriteLine("Listening on {0}; press Enter to stop.", url);
            Console.ReadLine();
            host.Close();
        }
    }
}
