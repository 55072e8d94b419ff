/*
 * Builds the text of a Python launcher script. The script takes one config file path, changes to
 * its own directory and checks that the file exists. It then starts machinekit with that file
 * through the launcher module and polls the launched processes every half second. Before starting,
 * it deletes two log files in the home directory; if startup fails, it prints the tail of those
 * logs to stderr and exits with a non-zero code.
 */
using System.Text;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    public static class MachinekitPythonRunCommand
    {   
        public static string GetFileContents()
        {
            var content = new StringBuilder();
            // Every line ends with a Unix newline. Tab characters in the C# strings become the
            // script's indentation, so changing them changes the Python block structure.
            content.AppendUnixLine("#!/usr/bin/python");
            content.AppendUnixLine("import sys");
            content.AppendUnixLine("import os");
            content.AppendUnixLine("import subprocess");
            content.AppendUnixLine("import argparse");
            content.AppendUnixLine("from time import sleep");
            content.AppendUnixLine("from machinekit import launcher");
            content.AppendUnixNewLine();
            // The parser module is imported under one name for both Python 2 and Python 3.
            content.AppendUnixLine("if sys.version_info >= (3, 0):");
            content.AppendUnixLine("\timport configparser");
            content.AppendUnixLine("else:");
            content.AppendUnixLine("\timport ConfigParser as configparser");
            content.AppendUnixNewLine();
            // At most this many bytes are read from the end of a log when reporting a failure.
            content.AppendUnixLine("MAX_DIAGNOSTIC_BYTES = 16000");
            content.AppendUnixLine("LINUXCNC_PRINT_LOG = os.path.expanduser('~/linuxcnc_print.txt')");
            content.AppendUnixLine("LINUXCNC_DEBUG_LOG = os.path.expanduser('~/linuxcnc_debug.txt')");
            content.AppendUnixNewLine();
            content.AppendUnixLine("def clear_previous_diagnostics():");
            // A missing log raises OSError, which is ignored so a first run proceeds normally.
            content.AppendUnixLine("\tfor path in (LINUXCNC_PRINT_LOG, LINUXCNC_DEBUG_LOG):");
            content.AppendUnixLine("\t\ttry:");
            content.AppendUnixLine("\t\t\tos.remove(path)");
            content.AppendUnixLine("\t\texcept OSError:");
            content.AppendUnixLine("\t\t\tpass");
            content.AppendUnixNewLine();
            content.AppendUnixLine("def read_log_tail(path, maximum_bytes):");
            content.AppendUnixLine("\ttry:");
            content.AppendUnixLine("\t\twith open(path, 'rb') as logfile:");
            content.AppendUnixLine("\t\t\tlogfile.seek(0, os.SEEK_END)");
            content.AppendUnixLine("\t\t\tlength = logfile.tell()");
            // Seeks to the last maximum_bytes bytes, or to the start of a shorter file: a
            // 40000-byte log is read from byte 24000, a 5000-byte log from byte 0.
            content.AppendUnixLine("\t\t\tlogfile.seek(max(0, length - maximum_bytes), os.SEEK_SET)");
            content.AppendUnixLine("\t\t\tcontents = logfile.read()");
            // Under Python 3 the read returns bytes, which are decoded with replacement characters
            // for invalid UTF-8; under Python 2 the read already yields str.
            content.AppendUnixLine("\t\t\tif not isinstance(contents, str):");
            content.AppendUnixLine("\t\t\t\tcontents = contents.decode('utf-8', 'replace')");
            content.AppendUnixLine("\t\t\treturn contents");
            // An unreadable or absent log gives an empty string rather than raising.
            content.AppendUnixLine("\texcept (IOError, OSError):");
            content.AppendUnixLine("\t\treturn ''");
            content.AppendUnixNewLine();
            content.AppendUnixLine("def report_startup_failure():");
            content.AppendUnixLine("\tdiagnostics = read_log_tail(LINUXCNC_DEBUG_LOG, MAX_DIAGNOSTIC_BYTES)");
            // The debug log is preferred, and the print log is used only when the debug log is
            // empty or only whitespace.
            content.AppendUnixLine("\tif not diagnostics.strip():");
            content.AppendUnixLine("\t\tdiagnostics = read_log_tail(LINUXCNC_PRINT_LOG, MAX_DIAGNOSTIC_BYTES)");
            content.AppendUnixLine("\tif diagnostics.strip():");
            // The doubled backslash in the C# string leaves a backslash-n escape in the Python
            // literal, which Python turns into a newline.
            content.AppendUnixLine("\t\tsys.stderr.write('\\nMachinekit startup diagnostics:\\n')");
            content.AppendUnixLine("\t\tsys.stderr.write(diagnostics)");
            content.AppendUnixLine("\t\tif not diagnostics.endswith('\\n'):");
            content.AppendUnixLine("\t\t\tsys.stderr.write('\\n')");
            content.AppendUnixLine("\telse:");
            content.AppendUnixLine("\t\tsys.stderr.write('\\nMachinekit startup failed; no diagnostics were reported.\\n')");
            content.AppendUnixLine("\tsys.stderr.flush()");
            content.AppendUnixNewLine();
            content.AppendUnixLine("parser = argparse.ArgumentParser(description='starts Fabrikam configs')");
            content.AppendUnixLine("parser.add_argument('config', nargs=1, help='path to config file')");
            content.AppendUnixNewLine();
            content.AppendUnixLine("args = parser.parse_args()");
            content.AppendUnixLine("configName = args.config[0]");
            content.AppendUnixNewLine();
            content.AppendUnixLine("launcher.register_exit_handler()");
            content.AppendUnixLine("launcher.set_debug_level(3)");
            // The working directory becomes the script's own folder before the existence check, so
            // a relative config path is resolved against that folder rather than the caller's
            // directory.
            content.AppendUnixLine("os.chdir(os.path.dirname(os.path.realpath(__file__)))");
            content.AppendUnixNewLine();
            content.AppendUnixLine("if not os.path.isfile(configName):");
            content.AppendUnixLine("\tsys.stderr.write('Config file %s does not exist' % configName)");
            content.AppendUnixLine("\texit(1)");
            content.AppendUnixNewLine();
            content.AppendUnixLine("try:");
            content.AppendUnixLine("\tlauncher.check_installation()");
            content.AppendUnixLine("\tlauncher.cleanup_session()");
            content.AppendUnixNewLine();
            // The default for NAME covers a missing option only; a missing EMC section still
            // raises, and neither except clause below catches that error.
            content.AppendUnixLine("\tcfg = configparser.ConfigParser({'NAME': ''})");
            content.AppendUnixLine("\tcfg.read(configName)");
            content.AppendUnixLine("\tmachineName = cfg.get('EMC', 'NAME')");
            content.AppendUnixNewLine();
            // Logs are cleared just before the start, so a failure report shows only this run's
            // output.
            content.AppendUnixLine("\tclear_previous_diagnostics()");
            content.AppendUnixLine("\tlauncher.start_process('machinekit ' + configName)");
            // The loop has no exit of its own; it ends only when an exception leaves it.
            content.AppendUnixLine("\twhile True:");
            content.AppendUnixLine("\t\tlauncher.check_processes()");
            content.AppendUnixLine("\t\tsleep(0.5)");
            content.AppendUnixLine("except subprocess.CalledProcessError as error:");
            // The exit call inside this handler is not caught by the SystemExit clause of the same
            // try, so the report prints once. A zero or missing return code still exits with 1.
            content.AppendUnixLine("\treport_startup_failure()");
            content.AppendUnixLine("\tlauncher.end_session()");
            content.AppendUnixLine("\texit(error.returncode if error.returncode else 1)");
            content.AppendUnixLine("except SystemExit as error:");
            // A non-integer code, such as None or a message string, counts as 1 and is reported as
            // a failure.
            content.AppendUnixLine("\texitCode = error.code if isinstance(error.code, int) else 1");
            content.AppendUnixLine("\tif exitCode != 0:");
            content.AppendUnixLine("\t\treport_startup_failure()");
            content.AppendUnixLine("\texit(exitCode)");
            content.AppendUnixNewLine();
            // Reached only if the try block finishes without an exception.
            content.AppendUnixLine("exit(0)");

            return content.ToString();
        }
    }
}
