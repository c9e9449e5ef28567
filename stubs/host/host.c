/*
 * Stand-in for the native host libraries (PluginCore, desktop, ModulePlugin, DocGeneratorPlugin,
 * PrirezaCOMSchedulerPluginDll). It is not the real host: it only keeps the callbacks that the
 * plug-ins register, and forwards every other entry point to one handler that the stand-in host
 * program (stubs/PrirezaHost) installs at start, so that the host's logic lives in C#.
 *
 * Every entry point the plug-ins import takes only integers and pointers, so each export here takes
 * its arguments as 64-bit integers and returns a 64-bit integer; on x86-64 the caller reads the low
 * byte for a 1-byte bool and the low 32 bits for an int, and ignores it for void.
 */
#include <stdint.h>
#include <string.h>
#include <stdio.h>

#define EXPORT __attribute__((visibility("default")))
typedef int64_t i64;

/* ---- registered callbacks, kept per name and app-domain id ---- */
#define MAX_CALLBACKS 512
static struct { char name[64]; int32_t domain; void *fn; } callbacks[MAX_CALLBACKS];
static int callbackCount = 0;

static void keep(const char *name, int32_t domain, void *fn, int keepFirst)
{
  for (int i = 0; i < callbackCount; i++) {
    if (callbacks[i].domain == domain && strcmp(callbacks[i].name, name) == 0) {
      if (!keepFirst)
        callbacks[i].fn = fn;
      return;
    }
  }
  if (callbackCount == MAX_CALLBACKS) {
    fprintf(stderr, "host stand-in: too many callbacks\n");
    return;
  }
  strncpy(callbacks[callbackCount].name, name, sizeof(callbacks[0].name) - 1);
  callbacks[callbackCount].domain = domain;
  callbacks[callbackCount].fn = fn;
  callbackCount++;
}

/* Returns the callback registered under a Register function's name for an app-domain id (-1: none given). */
EXPORT void *HostGetCallback(const char *name, int32_t domain)
{
  for (int i = 0; i < callbackCount; i++)
    if (callbacks[i].domain == domain && strcmp(callbacks[i].name, name) == 0)
      return callbacks[i].fn;
  return NULL;
}

/* Forgets the callbacks of an app domain that was unloaded. */
EXPORT void HostForgetDomain(int32_t domain)
{
  for (int i = 0; i < callbackCount; i++)
    if (callbacks[i].domain == domain)
      callbacks[i--] = callbacks[--callbackCount];
}

/* Calls a callback (or any function pointer handed in by a plug-in) with up to ten integer arguments. */
EXPORT i64 HostCall(void *fn, i64 a0, i64 a1, i64 a2, i64 a3, i64 a4, i64 a5, i64 a6, i64 a7, i64 a8, i64 a9)
{
  return ((i64 (*)(i64, i64, i64, i64, i64, i64, i64, i64, i64, i64))fn)(a0, a1, a2, a3, a4, a5, a6, a7, a8, a9);
}

/* ---- everything else goes to the handler of the host program ---- */
typedef i64 (*Handler)(const char *name, const i64 *args, int32_t count);
static Handler handler = NULL;

EXPORT void HostSetHandler(Handler h) { handler = h; }

static i64 forward(const char *name, const i64 *args, int32_t count)
{
  if (handler == NULL) {
    fprintf(stderr, "host stand-in: %s called before the host installed its handler\n", name);
    return 0;
  }
  return handler(name, args, count);
}

#define REGISTER(N, KEEP_FIRST) EXPORT void N(void *f) { keep(#N, -1, f, KEEP_FIRST); }
#define REGISTER_IN_DOMAIN(N) EXPORT void N(int32_t d, void *f) { keep(#N, d, f, 0); }
#define F0(N) EXPORT i64 N(void) { return forward(#N, NULL, 0); }
#define F1(N) EXPORT i64 N(i64 a) { i64 v[] = { a }; return forward(#N, v, 1); }
#define F2(N) EXPORT i64 N(i64 a, i64 b) { i64 v[] = { a, b }; return forward(#N, v, 2); }
#define F3(N) EXPORT i64 N(i64 a, i64 b, i64 c) { i64 v[] = { a, b, c }; return forward(#N, v, 3); }
#define F4(N) EXPORT i64 N(i64 a, i64 b, i64 c, i64 d) { i64 v[] = { a, b, c, d }; return forward(#N, v, 4); }
#define F5(N) EXPORT i64 N(i64 a, i64 b, i64 c, i64 d, i64 e) { i64 v[] = { a, b, c, d, e }; return forward(#N, v, 5); }
#define F6(N) EXPORT i64 N(i64 a, i64 b, i64 c, i64 d, i64 e, i64 f) { i64 v[] = { a, b, c, d, e, f }; return forward(#N, v, 6); }
#define F7(N) EXPORT i64 N(i64 a, i64 b, i64 c, i64 d, i64 e, i64 f, i64 g) { i64 v[] = { a, b, c, d, e, f, g }; return forward(#N, v, 7); }

/* PluginCore: the host keeps the first create/unload registration (the default domain's). */
REGISTER(RegisterCreateNewAppDomainFunction, 1)
REGISTER(RegisterUnloadAppDomainFunction, 1)
REGISTER_IN_DOMAIN(RegisterLoadPluginInAppDomainFunction)
REGISTER_IN_DOMAIN(RegisterLoadPluginExtensionsInAppDomainFunction)
REGISTER_IN_DOMAIN(RegisterRunScriptInAppDomainFunction)
REGISTER_IN_DOMAIN(RegisterRunScriptTextInAppDomainFunction)
F2(SetStringByToken) F1(IsUnitStringValid) F2(ToSI) F2(FromSI) F3(ParseNumberAsDouble) F5(ParseNumberAsComplex)
F3(AddMessage) F3(Log) F1(GetExeDir) F1(GetSysLibraryDir) F1(GetUserLibraryDir) F1(GetPersonalLibraryDir)

/* PrirezaCOMSchedulerPluginDll */
REGISTER_IN_DOMAIN(RegisterIsLaunchedInYourEnvironmentFunction)
REGISTER_IN_DOMAIN(RegisterGetSchedulerDisplayNameFunction)
REGISTER_IN_DOMAIN(RegisterGetThisJobIDFunction)
REGISTER_IN_DOMAIN(RegisterGetTempDirectoryFunction)
REGISTER_IN_DOMAIN(RegisterGetMessageStringForSigTermFunction)
REGISTER_IN_DOMAIN(RegisterGetUseRSMForEngineLaunchFunction)
REGISTER_IN_DOMAIN(RegisterGetMachineListForDistributionFunction)
REGISTER_IN_DOMAIN(RegisterLaunchProcessFunction)

/* ModulePlugin: COM objects */
F1(ModulePlugin_PostMainWndMessage) F0(ModulePlugin_CreateNewCOMObjectScope) F1(ModulePlugin_ReleaseCOMObjectScope)
F2(ModulePlugin_GetIDispatchAndAddRef) F3(ModulePlugin_WrapIDispatchGetHandle) F2(ModulePlugin_ReleaseIDispatch)
F2(ModulePlugin_AddRef) F3(ModulePlugin_GetIDispatchInfo) F4(ModulePlugin_InvokeIDispatchMethod)

/* ModulePlugin: user-defined outputs */
REGISTER_IN_DOMAIN(RegisterGetUDSNameFunction)
REGISTER_IN_DOMAIN(RegisterGetUDSDescriptionFunction)
REGISTER_IN_DOMAIN(RegisterGetContextNamesFunction)
REGISTER_IN_DOMAIN(RegisterGetUDSSweepNamesFunction)
REGISTER_IN_DOMAIN(RegisterGetCategoryNamesFunction)
REGISTER_IN_DOMAIN(RegisterGetInputUDSParamsFunction)
REGISTER_IN_DOMAIN(RegisterGetDynamicProbesFunction)
REGISTER_IN_DOMAIN(RegisterComputeFunction)
REGISTER_IN_DOMAIN(RegisterValidateFunction)
REGISTER_IN_DOMAIN(RegisterGetQuantityInfoFunction)
REGISTER_IN_DOMAIN(RegisterGetQuantityNamesFunction)
F3(IUDSInputData_GetSweepNamesForProbe) F2(IUDSInputData_GetRequiredQuantities) F4(IUDSInputData_GetSweepsDataForProbe)
F3(IUDSInputData_GetDoubleProbeData) F3(IUDSInputData_GetComplexProbeData) F2(IUDSInputData_GetVariableValues)
F3(IUDSInputData_GetInterpolationOrdersData)
F5(IUDSOutputData_SetDoubleQuantityData) F5(IUDSOutputData_SetSweepsData) F5(IUDSOutputData_SetComplexQuantityData)
F4(IUDSOutputData_SetTextStringQuantityData)
F2(IProgressMonitor_SetMajorMessage) F2(IProgressMonitor_SetMinorMessage) F2(IProgressMonitor_BeginTask)
F2(IProgressMonitor_SetProgressPercentage) F1(IProgressMonitor_CheckForAbort) F2(IProgressMonitor_EndTask)

/* DocGeneratorPlugin */
REGISTER_IN_DOMAIN(RegisterGetUDDNameFunction)
REGISTER_IN_DOMAIN(RegisterGetUDDDescriptionFunction)
REGISTER_IN_DOMAIN(RegisterShowDefaultSetupDialogFunction)
REGISTER_IN_DOMAIN(RegisterGetUDDInputParamsFunction)
REGISTER_IN_DOMAIN(RegisterSetupUDDInputParamsFunction)
REGISTER_IN_DOMAIN(RegisterGenerateFunction)
REGISTER_IN_DOMAIN(RegisterHandleUDDEventsFunction)
F2(IUDDInputHelper_GetUDSSolutions) F3(IUDDInputHelper_GetUDSContextNames) F3(IUDDInputHelper_GetUDSScriptFileName)
F3(IUDDInputHelper_GetUDSParameters) F3(IUDDInputHelper_GetUDSProbes) F3(IUDDInputHelper_GetUDSVariableValues)
F4(IUDDInput_GetDoubleData) F5(IUDDInput_GetDoubleDataByVariation) F5(IUDDInput_GetComplexData)
F6(IUDDInput_GetComplexDataByVariation) F4(IUDDInput_GetTextData) F5(IUDDInput_GetTextDataByVariation)
F3(IUDDInput_GetVariableValues) F3(IUDDInput_GetImage)
F5(IUDDInput_GetDoubleDataByName) F6(IUDDInput_GetDoubleDataByNameAndVar) F6(IUDDInput_GetComplexDataByName)
F7(IUDDInput_GetComplexDataByNameAndVar) F5(IUDDInput_GetTextDataByName) F6(IUDDInput_GetTextDataByNameAndVar)
F3(IUDDInput_GetCategoryNames) F4(IUDDInput_GetQuantityNames)

/* desktop */
REGISTER(RegisterLaunchIronPythonCommandWindowFunction, 0)
REGISTER(RegisterCloseIronPythonCommandWindowFunction, 0)
REGISTER(RegisterIsCommandWindowOpenedFunction, 0)
REGISTER(RegisterOnDeleteItemInDesktopFunction, 0)
REGISTER(RegisterDisposePermanentScriptEngine, 0)
REGISTER_IN_DOMAIN(RegisterExecuteFunction)
F3(RunScriptCmd) F2(RunScriptFile) F2(RunDesktopCommand) F3(RunProjectCommand) F4(RunDesignCommand)
F3(RunDefinitionManagerCommand) F5(RunEditorCommand) F5(RunModuleCommand) F6(GetAllProperties)
F1(GetDesktopIDispatchAndAddRef) F1(GetApplicationIDispatchAndAddRef) F2(GetIDispatchAndAddRef)
F1(GetApplicationName) F3(GetIDispatchInfo) F4(InvokeIDispatchMethod) F1(InitiateScriptHelpSearch)
