/* Stand-in for the Windows spooler, winspool.drv: RAW documents go to CUPS; its job id stands for the Windows one. */
#include <cups/cups.h>

int OpenPrinterA(char *name, char **printer, void *defaults) { *printer = strdup(name); return 1; }
int ClosePrinter(char *printer) { free(printer); return 1; }
int StartPagePrinter(char *printer) { return 1; }
int EndPagePrinter(char *printer) { return 1; }

int StartDocPrinterA(char *printer, int level, char **info)
{
    int job = cupsCreateJob(CUPS_HTTP_DEFAULT, printer, info[0], 0, NULL);
    return job && cupsStartDocument(CUPS_HTTP_DEFAULT, printer, job, info[0], CUPS_FORMAT_RAW, 1) == HTTP_STATUS_CONTINUE ? job : 0;
}

int WritePrinter(char *printer, char *data, int count, int *written) { *written = count; return cupsWriteRequestData(CUPS_HTTP_DEFAULT, data, count) == HTTP_STATUS_CONTINUE; }
int EndDocPrinter(char *printer) { return cupsFinishDocument(CUPS_HTTP_DEFAULT, printer) == IPP_STATUS_OK; }
