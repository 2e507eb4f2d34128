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

# --- 002 FastTool: what the TAFS driver and the FAST installer would give the support tool ---
# HKLM\SOFTWARE\Briririo Version_* (REG_SZ), the TAFS driver's HKLM\TAFS\DirtyFiles (binary: 4-byte header,
# UTF-16LE path, 4-byte trailer) and HKLM\TAFS\FileSets\<fileset> (binary: 32-byte header, UTF-16LE path;
# "0:0" is skipped), and <DebugLogDir>/tafsState.xml, the dump "tafsutils.exe -d L:" would write.
csharp -e '
System.Func<int, string, int, byte[]> bin = (head, path, tail) => {
    byte[] p = System.Text.Encoding.Unicode.GetBytes(path);
    byte[] b = new byte[head + p.Length + tail];
    System.Array.Copy(p, 0, b, head, p.Length);
    return b; };
Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Briririo");
foreach (string[] v in new[] { new[] { "Version_MAJ", "4" }, new[] { "Version_MIN", "2" }, new[] { "Version_PATCH", "0" },
                                new[] { "Version_FIX", "1" }, new[] { "Version_BUILD", "310" } })
    if (k.GetValue(v[0]) == null) k.SetValue(v[0], v[1]);   // kept when the base part already wrote them
k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("TAFS\\DirtyFiles");
k.SetValue("1", bin(4, "L:\\fs1\\docs\\report.docx", 4));
k.SetValue("2", bin(4, "L:\\fs1\\docs\\budget.xlsx", 4));
k.SetValue("3", bin(4, "L:\\fs2\\cad\\part-17.dwg", 4));
k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("TAFS\\FileSets\\fs1");
k.SetValue("0:0", new byte[32]);
k.SetValue("1:1", bin(32, "L:\\fs1\\docs\\report.docx", 0));
k.SetValue("1:2", bin(32, "L:\\fs1\\docs\\notes.txt", 0));
k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("TAFS\\FileSets\\fs2");
k.SetValue("0:0", new byte[32]);
k.SetValue("2:1", bin(32, "L:\\fs2\\cad\\part-17.dwg", 0));
'
fasttool_xmldir=$(csharp -e 'print(Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Briririo", "DebugLogDir", null) ?? "");')
mkdir -p "${fasttool_xmldir:?HKLM SOFTWARE\Briririo DebugLogDir is not set}"
cat > "$fasttool_xmldir/tafsState.xml" <<'XML'
<?xml version="1.0" encoding="utf-8"?>
<TAFSFsdStateInfo>
  <TAFSFsdGlobalInfo>
    <NTCSFsdFlags>0x0003FFFF</NTCSFsdFlags>
    <OutstandingNonPagedAllocations>12</OutstandingNonPagedAllocations>
    <OutstandingPagedAllocations>40</OutstandingPagedAllocations>
    <MaxWGBytes>5242880</MaxWGBytes>
    <TAFSPendingUpcallCount>0</TAFSPendingUpcallCount>
  </TAFSFsdGlobalInfo>
  <TAFSFsdVCBInfo>
    <VCBFlags>0x00000001</VCBFlags>
    <VCBOpenCount>3</VCBOpenCount>
    <TAFSFsdFileSetInfo>
      <FileSetName>fs1</FileSetName>
      <Flags>0x00000003</Flags>
      <State>4</State>
    </TAFSFsdFileSetInfo>
  </TAFSFsdVCBInfo>
  <TAFSFsdFCBRootInfo>
    <TAFSFsdFCBInfo id="1">
      <FCBFlags>0x00001800</FCBFlags>
      <TAFSFCBFlags>0x0C000000</TAFSFCBFlags>
      <OpenHandleCount>1</OpenHandleCount>
      <PtrCCBList>
        <PtrCCB0>
          <PtrObjectName>\fs1\docs\report.docx</PtrObjectName>
          <CCBFlags>0x90000022</CCBFlags>
          <TAFSCCBFlags>0x10000000</TAFSCCBFlags>
        </PtrCCB0>
      </PtrCCBList>
    </TAFSFsdFCBInfo>
    <TAFSFsdFCBInfo id="2">
      <FCBFlags>0x00000018</FCBFlags>
      <OpenHandleCount>0</OpenHandleCount>
      <PtrCCBList>
        <PtrCCB0>
          <CCBFlags>0x00008000</CCBFlags>
        </PtrCCB0>
      </PtrCCBList>
    </TAFSFsdFCBInfo>
  </TAFSFsdFCBRootInfo>
  <LogHeader>
    <LogVersion>1</LogVersion>
  </LogHeader>
  <LogData>
    <LogEntry>fs1 connected</LogEntry>
    <LogEntry>report.docx lease acquired</LogEntry>
  </LogData>
</TAFSFsdStateInfo>
XML

# --- 006 LMClientService: what 009's licence cmdlets write for a licensed client site ---
# HKLM\Software\Briririo\LicenseClient (LicenseServer, CustomerID, IntendedRole) and the site GUID beside the
# licence key (HKLM\Software\Briririo\LicenseKey siteGUID). The licence server is this machine's 007 (loopback).
csharp -e '
var c = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Briririo\LicenseClient");
c.SetValue("LicenseServer", "127.0.0.1");
c.SetValue("CustomerID", "gfcstorage");
if (c.GetValue("IntendedRole") == null) c.SetValue("IntendedRole", "core|edge");
var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Briririo\LicenseKey");
if (k.GetValue("siteGUID") == null) k.SetValue("siteGUID", System.Guid.NewGuid().ToString());
'

# --- 007 LMServerService: what the licence server's installer would make ---
# The policy file of the server (the prepopjobs.xml beside it is created by the server when missing).
lms_installdir=$(csharp -e 'print(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Briririo").GetValue("InstallationDir"));')
mkdir -p "$lms_installdir/policies/server"
[ -f "$lms_installdir/policies/server/DataPolicy.xml" ] || \
  cp "$(dirname "${BASH_SOURCE[0]}")/007_LMServerService/policies/server/DataPolicy.xml" "$lms_installdir/policies/server/DataPolicy.xml"
# TLS certificate of https://+:443/lms/: Mono's HttpListener reads <ApplicationData>/.mono/httplistener/443.cer + 443.pvk;
# Mono clients trust it through the system CA list synced into Mono's store.
lms_certdir="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/httplistener"
mkdir -p "$lms_certdir"
if [ ! -f "$lms_certdir/443.cer" ] || [ ! -f "$lms_certdir/443.pvk" ]; then
  lms_tmp=$(mktemp -d)
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" \
    -addext "subjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost" \
    -keyout "$lms_tmp/443.key" -out "$lms_tmp/443.pem" 2>/dev/null
  openssl x509 -in "$lms_tmp/443.pem" -outform DER -out "$lms_certdir/443.cer"
  openssl rsa -in "$lms_tmp/443.key" -outform PVK -pvk-none -out "$lms_certdir/443.pvk" 2>/dev/null
  rm -rf "$lms_tmp"
fi
openssl x509 -inform DER -in "$lms_certdir/443.cer" -out /usr/local/share/ca-certificates/gfc-lms-443.crt
update-ca-certificates >/dev/null 2>&1
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1

# --- 011 IxdaDor: what the edge's installer would make ---
# Win32 "\\?\" paths (job paths in the cache mount, files sent by other edges) reach Mono (MONO_IOMAP=all) as "/?/...".
[ -L '/?' ] || ln -s / '/?'
# Folder of the edge's job file policies\client\prepopjobs.xml.
ixd_installdir=$(csharp -e 'print(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Briririo").GetValue("InstallationDir"));')
mkdir -p "$ixd_installdir/policies/client"
