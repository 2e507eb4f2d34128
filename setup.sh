#!/usr/bin/env bash
# Makes the install-time state that the product's installer would write (run as root, before any start).
# Under Mono the registry is file based; run with the same MONO_REGISTRY_PATH (if any) as the programs.
# GFC_ROOT (default /var/lib/gfc) holds the install, debug-log and config folders.
set -euo pipefail
GFC_ROOT=${GFC_ROOT:-/var/lib/gfc}
mkdir -p "$GFC_ROOT/install" "$GFC_ROOT/logs" "$GFC_ROOT/config"

# HKLM\Software\Briririo: install folders and version.
csharp -e '
var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Briririo");
k.SetValue("InstallationDir", "'"$GFC_ROOT/install"'");
k.SetValue("DebugLogDir", "'"$GFC_ROOT/logs"'");
k.SetValue("ConfigDir", "'"$GFC_ROOT/config"'");
k.SetValue("Version_MAJ", "1"); k.SetValue("Version_MIN", "0"); k.SetValue("Version_PATCH", "0"); k.SetValue("Version_BUILD", "0");
'

# 009 Briririo.Zalvimex.Prime: the empty local pre-population policy database (Scheduler) in the config folder.
mkdir -p "$GFC_ROOT/config/FASTShare\$/Scheduler"
[ -f "$GFC_ROOT/config/FASTShare\$/Scheduler/policydb.xml" ] || \
  cp "$(dirname "$0")/009_BriririoZalvimexPrime/config/policydb.xml" "$GFC_ROOT/config/FASTShare\$/Scheduler/policydb.xml"

# --- 005 GfcCIAgentService: what the monitoring agent's and the licence server's installers would write ---
# HKLM\Software\Briririo\CIConfig: where the agent uploads (CIBaseUrl, CIApiKey). Here the base URL points at the
# loopback Cloud Insights ingest stand-in (stubs/CloudInsightsIngest, started with the same key, see README).
# HKLM\Software\Briririo\LicenseServer: present on a node that hosts the licence server (007), so the agent
# adds "lms" to its role and reads the licence summary from https://127.0.0.1/lms/api/v1/license.
csharp -e '
var ci = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Briririo\CIConfig");
if (ci.GetValue("CIBaseUrl") == null) ci.SetValue("CIBaseUrl", "http://127.0.0.1:8090");
if (ci.GetValue("CIApiKey") == null) ci.SetValue("CIApiKey", "local-ci-key");
Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Briririo\LicenseServer").Close();
'
