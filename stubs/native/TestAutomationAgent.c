/*
 * Stand-in for the automation agent library that torneTec.Common.Automation.AutomationFlag asks
 * whether a UI automation tool drives the process, built as libTestAutomationAgent.so. The
 * process counts as automated when the environment variable TORNETEC_AUTOMATED is "1".
 */
#include <stdlib.h>
#include <string.h>

int IsProcessAutomated(void)
{
    const char *value = getenv("TORNETEC_AUTOMATED");

    return value != NULL && strcmp(value, "1") == 0 ? 1 : 0;
}
