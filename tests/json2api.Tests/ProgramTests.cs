/*
 * Runs the json2api console program end to end and checks what it prints and the TypeScript file
 * it writes. The run helper loads the program's assembly and invokes its non-public static Main
 * with the given arguments. It returns everything written to Console during that call. Each test
 * calls run with input and output file names, then checks the returned text and, where one should
 * exist, the output file in the test's base directory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace json2api.Tests
{
    // One class: its tests never run in parallel, so capturing the global Console is safe.
    public class ProgramTests
    {
        /// <summary>
        /// Output files are read and deleted here, so the tests assume the program resolves the
        /// relative names it is given against this directory.
        /// </summary>
        static readonly string folder = AppDomain.CurrentDomain.BaseDirectory;

        // Runs json2api as its user does: Program.Main with the command line's arguments.
        static string run(params string[] args)
        {
            // GetMethod is asked only for non-public static members, so if Main were public it
            // would return null and the Invoke below would throw a NullReferenceException.
            var main = Assembly.Load("json2api").GetType("json2api.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The previous writer is kept and put back in finally, so an exception from Main does
            // not leave later tests writing into this capture.
            var before = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try { main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(before); }
            return captured.ToString();
        }

        [Fact]
        public void Convert_writes_header_interfaces_forms_and_tag_classes()
        {
            // Deleting first means the file read below must come from this run, not an earlier
            // one; File.Delete does nothing when the file is absent.
            File.Delete(Path.Combine(folder, "index.ts"));
            string said = run("api.json", "index.ts");
            Assert.Contains("index.ts generated", said);
            string ts = File.ReadAllText(Path.Combine(folder, "index.ts"));

            Assert.Contains("class j2t{", ts);
            Assert.Contains("private static host: string = 'api.shop.test'", ts);
            Assert.Contains("private static schemes: string = 'https'", ts);
            Assert.Contains("private static basePath: string = '/v1'", ts);
            Assert.Contains("private static consumes: string = 'application/json'", ts);
            Assert.Contains("private static security: string = 'Bearer'", ts);
            Assert.Contains("localStorage.getItem('jwttoken')", ts);

            // the generated regex puts `extra` in place of one {name}
            string regex = Regex.Match(ts, @"let regex = /(.+)/ ").Groups[1].Value;
            // The pattern is lifted from the generated source, and Replace with a count of 1 swaps
            // only the first match, so "/products/{id}/" with "5" must become "/products/5/".
            Assert.Equal("/products/5/", new Regex(regex).Replace("/products/{id}/", "5", 1));

            Assert.Contains("export interface Product{", ts);
            Assert.Contains(" readonly id?: number", ts);
            Assert.Contains(" name: string", ts);
            Assert.Contains(" labels?: Array<string>", ts);
            Assert.Contains(" category?: Category", ts);
            Assert.Contains("export interface Category{", ts);

            Assert.Contains("export const ProductForm = new FormGroup({", ts);
            Assert.Contains("name: new FormControl('',[Validators.required,Validators.minLength(1),Validators.maxLength(50)])", ts);
            Assert.Contains("email: new FormControl('',[Validators.required,Validators.email])", ts);
            Assert.Contains("price: new FormControl(0)", ts);
            Assert.Contains("export const CategoryForm = new FormGroup({", ts);

            Assert.Contains("export class Products{", ts);
            Assert.Contains("export class Sales_Orders{", ts);
            Assert.Contains("static list(extra:any){return j2t.o('get','/products/',null,extra)}", ts);
            Assert.Contains("static create(data:Product){return j2t.o('post','/products/',data)}", ts);
            Assert.Contains("* price?: number [Price] ", ts);
            // path parameters after the operations, before them, and on the operation itself
            Assert.Contains("static read(extra:any){return j2t.o('get','/products/{id}/',null,extra)}", ts);
            Assert.Contains("static read(extra:any){return j2t.o('get','/orders/{code}/',null,extra)}", ts);
            Assert.Contains("static invoice_read(extra:any){return j2t.o('get','/invoices/{number}/',null,extra)}", ts);
        }

        [Theory]
        [InlineData("{\"openapi\": \"3.0.0\", \"swagger\": \"2.0\"}", "invalid json, only swagger json are accepted!")]
        [InlineData("{\"swagger\": \"1.2\"}", "invalid swagger version, only version 2.0 are accepted!")]
        public void Refuse_a_file_that_is_not_swagger_2(string json, string message)
        {
            File.WriteAllText(Path.Combine(folder, "refused.json"), json);
            // Removing any old output lets the File.Exists check prove that a refused input leaves
            // no file behind.
            File.Delete(Path.Combine(folder, "refused.ts"));
            Assert.Contains(message, run("refused.json", "refused.ts"));
            Assert.False(File.Exists(Path.Combine(folder, "refused.ts")));
        }

        [Fact]
        public void Usage_on_wrong_arguments_or_missing_input()
        {
            // With one argument instead of two the program prints usage; an input that does not
            // exist is reported by its name.
            Assert.Contains("invalid args. [example: json2api api.json index.ts]", run("api.json"));
            Assert.Contains("missing.json not found", run("missing.json", "missing.ts"));
        }
    }
}
