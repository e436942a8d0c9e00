using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace torneTec.Common.Types.CVCalculator
{
    /// <summary>
    /// Represents a dynamically created calculator.
    /// </summary>
    [Serializable]
    public class Calculator : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Each instance compiles its own class into its own in-memory assembly. These fields hold
        /// the results of that one compilation.
        /// </summary>
        private object calculator;
        private MethodInfo methodEval;
        /// <summary>
        /// Set only when compilation produced an instance. Calculate invokes it directly.
        /// </summary>
        private EvalDelegate delegateEval;
        private int parameterCount;
        private CompilerParameters compilerParameters = new CompilerParameters();
        private CodeDomProvider codeProvider = CodeDomProvider.CreateProvider(@"CSharp");
        private string lambdaExpression = string.Empty;
        private string funcExpression = string.Empty;
        private string dynamicCalculatorString = string.Empty;
        private string className = string.Empty;

        /// <summary>
        /// Shared by all instances in one AppDomain, so generated class names stay unique there.
        /// The separate calculator domain keeps its own counter.
        /// </summary>
        private static ulong classIdentifier = 0;
        private static object staticMemberLock = new Object();

        private static AppDomain appdomain = null;
        /// <summary>
        /// Full type name of HistoryObjectBase, spliced into the generated source as a parameter
        /// type and as a cast.
        /// </summary>
        private static string historyObjectClassName = typeof(HistoryObjectBase).ToString();
        
        /// <summary>
        /// Initializes a new instance of the Calculator class.
        /// </summary>
        /// <param name="formula">A string containing a formula.</param>
        /// <param name="typedParameters">An object[] containing parameters likely passed to the formula for evaluation.</param>
        public Calculator(string formula, object[] typedParameters)
        {
            // Initialize must come first: it picks the unique class name and the compiler settings
            // that the templates and the compile step below rely on.
            Initialize();
            
            // typedParameters must be non-null and hold no null items, since GetType is called on
            // each of them below.
            parameterCount = typedParameters.GetLength(0);

            lambdaExpression = Calculator.CreateLambdaExpressionTemplateDynamic(formula, typedParameters);
            funcExpression = Calculator.CreateFuncExpressionTemplate(parameterCount);

            StringBuilder paramString = new StringBuilder();
            int paramIndex = 0;
            foreach (object item in typedParameters)
            {
                // Only direct subclasses of HistoryObjectBase are typed as HistoryObjectBase in
                // the generated code. Everything else, including deeper subclasses, is passed as
                // dynamic. This check must match the one in CreateLambdaExpressionTemplateDynamic,
                // or the call to genericFunction will not compile.
                if (item.GetType().BaseType != typeof(HistoryObjectBase))
                {
                    paramString.Append(String.Format("parameters[{0}]", paramIndex));
                }
                else
                {
                    // Example: for two arguments where only the second derives directly from
                    // HistoryObjectBase, this builds "parameters[0], (X) parameters[1]", with X
                    // the full name of HistoryObjectBase.
                    paramString.Append(String.Format("({0}) parameters[{1}]", Calculator.historyObjectClassName, paramIndex));
                }

                if (paramIndex < typedParameters.GetLength(0) - 1)
                {
                    paramString.Append(", ");
                }
                paramIndex++;
            }

            // paramIndex now equals the argument count.
            CreateAndCompileClass(formula, paramIndex, paramString.ToString());
        }

        /// <summary>
        /// Initializes a new instance of the Calculator class.
        /// </summary>
        /// <param name="formula">A String containing a formula.</param>
        public Calculator(string formula)
        {
            PrepareCalculator(formula);
        }

        /// <summary>
        /// Initializes a new instance of the Calculator class.
        /// </summary>
        public Calculator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Calculator class.
        /// </summary>
        /// <param name="formula">A string containing a formula.</param>
        /// <param name="parameterCount">The number of parameters the formula needs when evaluated.</param>
        public Calculator(string formula, int parameterCount)
        {
            PrepareCalculator(formula, parameterCount);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Calculator()
        {
            Dispose(false);
        }

        /// <summary>
        /// The domain for avoiding lock of appDomain for assembly of calculator.
        /// </summary>
        public static AppDomain CalculatorAppDomain
        {
            // Null until CreateInSeparateDomain first creates the domain. All later calls reuse
            // it.
            get { return Calculator.appdomain; }
        }

        /// <summary>
        /// Returns the number of parameters the formula needs when evaluated.
        /// </summary>
        public long ParameterCount
        {
            get { return parameterCount; }
        }

        /// <summary>
        /// Optional property which points to the generated DynamicCalculator.
        /// </summary>
        protected object DynamicCalculator
        {
            get { return calculator; }
            private set { calculator = value; }
        }

        /// <summary>
        /// Creates an instance of a Calculator in a separate Appdomain and assigns it the supplied formula.
        /// Use this method if the calculated values should have security restrictions in place.
        /// Advantage: Calculating an infinite loop won't hang your application ...
        /// Disadvantage: ... unless there is the need of an eternal loop.
        /// </summary>
        /// <param name="formula">The formula.</param>
        /// <returns>A new calculator with the specified formula.</returns>
        public static Calculator CreateInSeparateDomain(string formula)
        {
            // The domain is created once and shared by every calculator made here.
            if (Calculator.appdomain == null)
            {
                AppDomainSetup domaininfo = AppDomain.CurrentDomain.SetupInformation;

                AppDomainSetup setupInfo = new AppDomainSetup();
                // Copying the application base lets the new domain find this assembly by name in
                // CreateInstanceAndUnwrap.
                setupInfo.ApplicationBase = domaininfo.ApplicationBase;
                setupInfo.LoaderOptimization = domaininfo.LoaderOptimization;

                // Get default security policy based on the "MyComputer" zone
                Evidence domainevidence = new Evidence();
                // AddHost, since Mono lacks AddHostEvidence.
#pragma warning disable 618
                domainevidence.AddHost(new Zone(SecurityZone.MyComputer));
#pragma warning restore 618

                // Create sandbox permissions: the standard sandbox of the MyComputer zone is full
                // trust, which Mono's GetStandardSandbox does not implement.
                PermissionSet sandbox = new PermissionSet(PermissionState.Unrestricted);
                if (sandbox != null)
                {
                    AssemblyName assemblyName = typeof(Calculator).Assembly.GetName();
                    // Assemblies given by strong name to CreateDomain run fully trusted in the new
                    // domain, whatever its permission set.
                    StrongName strongName = new StrongName(new StrongNamePublicKeyBlob(assemblyName.GetPublicKey()),
                                                            assemblyName.Name, assemblyName.Version);
                    sandbox.AddPermission(new SecurityPermission(SecurityPermissionFlag.Execution));
                    sandbox.AddPermission(new ReflectionPermission(ReflectionPermissionFlag.MemberAccess));
                    Calculator.appdomain = AppDomain.CreateDomain("Calculator Domain", domainevidence, setupInfo, sandbox, strongName);
                }
            }

            Calculator calculator = null;
            try
            {
                if(Calculator.appdomain != null)
                {
                    string fullName = typeof(Calculator).FullName;
                    if(fullName != null)
                    {
                        // Returns a proxy. Calculator derives from MarshalByRefObject, so
                        // PrepareCalculator and later Calculate calls run in the calculator
                        // domain, where compilation and evaluation happen.
                        calculator = Calculator.appdomain.CreateInstanceAndUnwrap(typeof(Calculator).Assembly.GetName().Name, fullName) as Calculator;
                    }
                    if(calculator != null)
                    {
                        calculator.PrepareCalculator(formula);
                    }
                    
                }
            }
            catch (Exception)
            {
            }
            // Any exception while creating or preparing the instance, including a compile error in
            // the formula, ends with null being returned.
            return calculator;
        }

        /// <summary>
        /// Calculates the value of the given formula with all the formula parameters.
        /// </summary>
        /// <param name="formulaParameters">An object[] containing the parameters to pass to the formula for evaluation.</param>
        /// <returns>An object representing the calculated value of the formula.</returns>
        public object Calculate(object[] formulaParameters)
        {
            // formulaParameters must hold at least ParameterCount items. The generated Eval reads
            // indexes 0 to ParameterCount - 1 and ignores any beyond.
            return delegateEval(formulaParameters);
        }

        /// <summary>
        /// Releases all resources used by Calculator.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases all managed and unmanaged resources used by Calculator.
        /// </summary>
        /// <param name="disposing">Indicates whether to release managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Runs from both Dispose and the finalizer. It deletes the temp files registered in
            // Initialize, including the output assembly path.
            compilerParameters.TempFiles.Delete();
            if (disposing)
            {
                // Only an explicit Dispose suppresses the finalizer.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Name of the class the generated calculator derives from. An override must return a type
        /// the generated source can resolve through its using directives and referenced assemblies.
        /// </summary>
        protected virtual string GetBaseClassName()
        {
            return "DynamicCalculatorBase";
        }

        /// <summary>
        /// Ids run 1, 2, ... and wrap from ulong.MaxValue back to 1, never 0. The lock keeps two
        /// threads from taking the same id.
        /// </summary>
        private static ulong IncrementClassIdentifier()
        {
            lock (Calculator.staticMemberLock)
            {
                if (Calculator.classIdentifier < ulong.MaxValue)
                {
                    Calculator.classIdentifier++;
                }
                else
                {
                    Calculator.classIdentifier = 1;
                }
                return Calculator.classIdentifier;
            }
        }

        /// <summary>
        /// Builds the delegate type used for the formula. For parameterCount 2: "public delegate
        /// TResult FuncEx&lt;in T1, in T2,  out TResult&gt;(T1 arg1,T2 arg2);". For 0, the type has
        /// only TResult and no arguments.
        /// </summary>
        private static string CreateFuncExpressionTemplate(long parameterCount)
        {
            StringBuilder funcString = new StringBuilder();
            funcString.Append(@"public delegate TResult FuncEx<");
            for (long parameterIndex = 1; parameterIndex <= parameterCount; parameterIndex++)
            {
                funcString.AppendFormat("in T{0}, ", parameterIndex);
            }
            funcString.Append(" out TResult>(");
            for (long i = 1; i <= parameterCount; i++)
            {
                funcString.AppendFormat("T{0} arg{0}", i);
                if (i < parameterCount)
                {
                    funcString.Append(@",");
                }
            }
            funcString.Append(@");");
            return funcString.ToString();
        }

        /// <summary>
        /// Declares the formula as a FuncEx variable, with one type argument per parameter plus
        /// object for the result. The formula must be a lambda of that arity with no trailing
        /// semicolon, since one is appended when the class is built. Returns an empty string for
        /// null typedParameters.
        /// </summary>
        private static string CreateLambdaExpressionTemplateDynamic(string formula, object[] typedParameters)
        {
            StringBuilder lambdaExpr = new StringBuilder();
            if (typedParameters != null)
            {
                lambdaExpr.Append(@"FuncEx<");
                foreach (object typedParameter in typedParameters)
                {
                    if (typedParameter.GetType().BaseType != typeof(HistoryObjectBase))
                    {
                        lambdaExpr.Append(@"dynamic,");
                    }
                    else
                    {
                        lambdaExpr.AppendFormat(@"{0} ,", Calculator.historyObjectClassName);
                    }
                }
                lambdaExpr.Append(@"object>");
                lambdaExpr.Append(@" genericFunction = ");
                lambdaExpr.Append(formula);
            }
            return lambdaExpr.ToString();
        }

        /// <summary>
        /// Same as the overload above, with every parameter dynamic. Example for 2:
        /// "FuncEx&lt;dynamic,dynamic,object&gt; genericFunction = " followed by the formula.
        /// </summary>
        private static string CreateLambdaExpressionTemplateDynamic(string formula, int parameterCount)
        {
            StringBuilder lambdaExpr = new StringBuilder();
            lambdaExpr.Append(@"FuncEx<");
            for (long i = 0; i < parameterCount; i++)
            {
                lambdaExpr.Append(@"dynamic,");
            }
            lambdaExpr.Append(@"object>");
            lambdaExpr.Append(@" genericFunction = ");
            lambdaExpr.Append(formula);
            return lambdaExpr.ToString();
        }

        /// <summary>
        /// Accepts either a C# lambda or the short form "lambda x, y: x + y", which becomes "( x,
        /// y)=&gt; x + y".
        /// </summary>
        private string PrepareCalculator(string formula)
        {
            Initialize();

            parameterCount = 0;
            // check if formula starts with lambda - then replace the shortcuts to build a lambda expression
            // (only the leading keyword and the first colon, so a colon in the body stays)
            if (formula.StartsWith(@"lambda"))
            {
                formula = "(" + formula.Substring(@"lambda".Length);
                formula = new Regex(@":").Replace(formula, ")=>", 1);
            }

            string[] parts = formula.Split('=');
            if (parts.Length >= 1)
            {
                // Example: "( x, y)=> x + y" splits at '=' into "( x, y)" and "> x + y". The first
                // part has one comma, so the count is two.
                parameterCount = parts[0].Split(new char[] { ',' }).Length;
            }

            string parameters = PrepareFormula(formula, parameterCount);
            CreateAndCompileClass(formula, parameterCount, parameters);

            return formula;
        }

        private void PrepareCalculator(string formula, int formulaParameterCount)
        {
            Initialize();

            // The count is taken as given. It must match the lambda's arity or compilation fails.
            parameterCount = formulaParameterCount;

            string parameters = PrepareFormula(formula, parameterCount);
            CreateAndCompileClass(formula, parameterCount, parameters);
        }

        /// <summary>
        /// Sets both templates for a formula whose parameters are all dynamic. Returns the argument
        /// list, for example "parameters[0], parameters[1]" for 2.
        /// </summary>
        private string PrepareFormula(string formula, int formulaParameterCount)
        {
            funcExpression = Calculator.CreateFuncExpressionTemplate(formulaParameterCount);
            lambdaExpression = Calculator.CreateLambdaExpressionTemplateDynamic(formula, formulaParameterCount);

            StringBuilder paramString = new StringBuilder();
            for (long i = 0; i < formulaParameterCount; i++)
            {
                paramString.Append(String.Format("parameters[{0}]", i));
                if (i < formulaParameterCount - 1)
                    paramString.Append(@", ");
            }
            return paramString.ToString();
        }

        /// <summary>
        /// Generated source, with line breaks added: the FuncEx delegate declaration, then "public
        /// class DynamicCalculatorN : Base { static public object Eval(object[] parameters) {
        /// lambda; return genericFunction(paramNames); } }". The delegate type sits outside the
        /// class, before it.
        /// </summary>
        private void CreateAndCompileClass(string formula, long paramCount, string paramNames)
        {
            StringBuilder eval = new StringBuilder();
            // set using-statements
            eval.Append(@"using System;");
            eval.Append(@"using torneTec.Common.Types.CVCalculator;");
            eval.Append(@"using Microsoft.CSharp;");

            // define class
            eval.AppendFormat(@"{0}", funcExpression);
            eval.AppendFormat(@"public class {0} : {1}", className, GetBaseClassName());
            eval.Append(@"{");

            // define eval method
            eval.Append(@" static public object Eval(object[] parameters)");
            eval.Append(@" {");
            eval.AppendFormat(@" {0};", lambdaExpression);
            eval.AppendFormat(@" return genericFunction({0});", paramNames);
            eval.Append(@" }");

            eval.Append(@"}");

            this.dynamicCalculatorString = eval.ToString();

            DynamicCalculator = CreateDynamicCalculator();
            if (calculator != null)
            {
                // Reached only when an instance exists. A build that yields none leaves the
                // delegate unset.
                methodEval = calculator.GetType().GetMethod("Eval");
                delegateEval = (EvalDelegate)Delegate.CreateDelegate(typeof(EvalDelegate), methodEval);
            }
        }

        private object CreateDynamicCalculator()
        {
            CompilerResults compilerResults = codeProvider.CompileAssemblyFromSource(compilerParameters, dynamicCalculatorString);

            object dynamicCalculator = null;
            try
            {
                // Mono gives no assembly for a failed build where .NET throws FileNotFoundException.
                Assembly compiledAssembly = compilerResults.CompiledAssembly ?? throw new FileNotFoundException();
                // className is new for each Initialize call, so each compile gets its own class
                // name and output file.
                dynamicCalculator = compiledAssembly.CreateInstance(className);
            }
            catch (FileNotFoundException)
            {
                if (compilerResults.Errors.Count > 0)
                {
                    // Only the first compiler error is reported, as the message of an
                    // ArgumentException.
                    throw new ArgumentException(compilerResults.Errors[0].ErrorText);
                }
            }

            // Warnings do not count here. HasErrors is true only for errors.
            if (dynamicCalculator != null && compilerResults.Errors.HasErrors)
            {
                throw new ArgumentException(compilerResults.Errors[0].ErrorText);
            }

            return dynamicCalculator;
        }

        /// <summary>
        /// Called once per compilation, before the source is built. Each call takes a new class
        /// name.
        /// </summary>
        void Initialize()
        {
            className = String.Format(@"DynamicCalculator{0}", IncrementClassIdentifier());

            compilerParameters.GenerateInMemory = true;
            compilerParameters.GenerateExecutable = false;
            compilerParameters.CompilerOptions = @"/optimize";

            string tempfolder = Path.GetTempPath();
            // With keepFiles false, Dispose deletes every file in this collection, including the
            // output assembly added below.
            compilerParameters.TempFiles = new TempFileCollection(tempfolder, false);
            compilerParameters.OutputAssembly = Path.Combine(tempfolder, className + @".dll");
            compilerParameters.TempFiles.AddFile(compilerParameters.OutputAssembly, false);
            
            // The dynamic parameter types in the generated lambda need System.Core and
            // Microsoft.CSharp.
            compilerParameters.ReferencedAssemblies.Add(@"System.Core.dll");
            compilerParameters.ReferencedAssemblies.Add(@"Microsoft.CSharp.dll");

            string configPath = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            if(configPath != null)
            {
                compilerParameters.ReferencedAssemblies.Add(Path.Combine(configPath, Assembly.GetCallingAssembly().ManifestModule.Name));
            }
        }
    }
}
