/*
 * Command-line entry that picks one automation job by name, passes it its arguments and prints
 * whatever code the job returns, or a usage line when the job name is missing or unknown.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace VoiceEditorAutomation
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            Console.WriteLine(await Run(args) ?? "usage: VoiceEditorAutomation PlayVoicePeak|SaveCevioCSUIA|CheckCevioCSProgressBar|InvokeVoicePeakSaveDialog|SaveAIVoiceUIA|SaveGynoidTalkUIA [ARGS...]");
        }

        // Runs the job named by args[0] and returns its code; null for an unknown job.
        public static async Task<object> Run(string[] args)
        {
            // FirstOrDefault yields null for an empty args array, which falls to default and so to
            // the usage text.
            switch (args.FirstOrDefault())
            {
                case "PlayVoicePeak":
                    // args[1] must be present and must parse as an integer here.
                    return await new PlayVoicePeak.Play().Execute(int.Parse(args[1]));
                case "SaveCevioCSUIA":
                    return await new SaveCevioCSUIA.Save().Execute(Input(args));
                case "CheckCevioCSProgressBar":
                    return await new CheckCevioCSProgressBar.Check().Execute("");
                case "InvokeVoicePeakSaveDialog":
                    return await new InvokeVoicePeakSaveDialog.Save().Execute("");
                case "SaveAIVoiceUIA":
                    return await new SaveAIVoiceUIA.Save().Execute(Input(args));
                case "SaveGynoidTalkUIA":
                    return await new SaveGynoidTalkUIA.Save().Execute(Input(args));
                default:
                    return null;
            }
        }

        // The key=value arguments after the job name; a value that parses as an int is an int.
        private static ExpandoObject Input(string[] args)
        {
            IDictionary<string, object> input = new ExpandoObject();
            foreach (string arg in args.Skip(1))
            {
                // Splitting into at most two parts keeps any later '=' in the value: "path=a=b"
                // gives key "path" and value "a=b".
                string[] pair = arg.Split(new[] { '=' }, 2);
                // A repeated key overwrites the earlier value; "rate=120" stores the int 120,
                // while "rate=fast" stores the string "fast".
                input[pair[0]] = int.TryParse(pair[1], out int number) ? (object)number : pair[1];
            }
            return (ExpandoObject)input;
        }
    }
}
