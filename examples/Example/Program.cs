using System;
using System.Threading;
using System.Xml.Serialization;

namespace Ixledor.Library.Example
{
    class Program
    {
        // Clears the web cache under each URL given, on a pool of two threads, and writes what each call removed.
        static void Main(string[] args)
        {
            var removed = new Types.SaveableDictionary<string, int>();
            // With no URLs the count starts at zero, so the wait below returns at once.
            using (var done = new CountdownEvent(args.Length))
            using (var pool = new ThreadPool("WebCache", 2))
            {
                foreach (string url in args)
                {
                    pool.QueueUserWorkItem(state =>
                    {
                        int count = WebCache.RemoveAllUnder((string)state);
                        // Two pool threads may write at the same time, so every write takes the
                        // dictionary's lock.
                        lock (removed) removed[(string)state] = count;
                        done.Signal();
                    }, url);
                }
                // Waiting here means no result is missing when the pool is disposed and the
                // dictionary is written out.
                done.Wait();
            }

            new XmlSerializer(removed.GetType()).Serialize(Console.Out, removed);
            Console.WriteLine();
        }
    }
}
