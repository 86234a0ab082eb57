/*
 * Console demo of the phone clients: the Nextiva client when the first argument is "nextiva",
 * RingCentral otherwise. It prints connect, error and call notifications, connects with the
 * remaining arguments, then rings out each line read from standard input until input ends.
 */
using System;
using CloudPhoneSystems.Classes;
using CloudPhoneSystems.Interfaces;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            ICloudPhoneSystem phone = args[0] == "nextiva" ? (ICloudPhoneSystem)new NextivaAPI() : new RingCentralAPI();
            phone.OnConnect = () => Console.WriteLine("Connected");
            phone.OnError = () => Console.WriteLine("Error");
            phone.OnNotify = call => Console.WriteLine("Call: {0} {1} {2}", call.CallDirection, call.PhoneNumber, call.CallerName);
            // args[1] and args[2] are required, so fewer than three arguments throw here. args[3]
            // and args[4] fall back to null, and test mode is on only when args[5] is exactly
            // "test".
            phone.Connect(args[1], args[2], args.Length > 3 ? args[3] : null, args.Length > 4 ? args[4] : null, args.Length > 5 && args[5] == "test");

            string number;
            while ((number = Console.ReadLine()) != null)
                phone.RingOut(number);
        }
    }
}
