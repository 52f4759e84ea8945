#!/bin/sh
# Stand-in for msiexec.exe, copied to the output folder under that name: runs the Windows Installer
# stand-in (WindowsInstaller.exe beside it) under Mono. Mono finds it in the working folder or on
# PATH, as Windows finds msiexec.exe on the system path.
exec mono "$(dirname "$0")/WindowsInstaller.exe" "$@"
