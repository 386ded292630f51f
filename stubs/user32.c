/* Stand-in for Windows' user32 under Mono: only the two window functions that
   DbModuleImplementation imports. This host has no window of the application's dialog
   classes (TBstDlg, TKonstrStammDlg, TFenstDlg), so FindWindow finds none and
   SetForegroundWindow reports failure. Built into libuser32.so by DbModuleWrapper.csproj. */
#include <stddef.h>

void *FindWindow(const void *lpClassName, const void *lpWindowName) {
  return NULL;
}

int SetForegroundWindow(void *hWnd) {
  return 0;
}
