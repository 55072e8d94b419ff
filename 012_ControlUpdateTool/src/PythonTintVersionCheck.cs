/*
 * Builds, as one string, the source of a Python 2 script that asks a device on a serial port for
 * its firmware version and prints it as major.minor. Filename holds the name for that script.
 * GetFileContents keeps no state and appends the script one line at a time. Once run, the script
 * sends one framed query packet and reads bytes until the port goes quiet. It then unescapes the
 * bytes, checks their checksum and takes the version from the payload.
 */
using Solsarel.Core;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace ControlUpdateTool
{
    public static class PythonTintVersionCheck
    {
        /// <summary>
        /// Name for the generated script; nothing in this class writes a file with it.
        /// </summary>
        public const string Filename = "thc-query-version.py";
        /// <summary>
        /// Returns a newly built string on each call, so callers can write or compare it freely.
        /// </summary>
        public static string GetFileContents()
        {
            // This C# builder is named b; the b inside the quoted Python lines is the script's own
            // loop variable and is unrelated.
            var b = new System.Text.StringBuilder();
            b.AppendUnixLine("# This program is used to query a SOLSAREL Torch Interface");
            b.AppendUnixLine("# for the loaded firmware version");
            b.AppendUnixLine("# It expects the com port to already exist (overlay applied if necessary)");
            b.AppendUnixLine("import sys");
            b.AppendUnixLine("import struct");
            b.AppendUnixLine("import serial");
            b.AppendUnixLine("import io");
            b.AppendUnixLine("import os");
            b.AppendUnixLine("import ConfigParser");
            b.AppendUnixLine("from time import sleep");
            b.AppendUnixLine("from os import path");
            b.AppendUnixLine("");
            // Parses the whole captured byte buffer with a small state machine. SEARCH_HDR skips
            // bytes until an 0xFE delimiter. INMSG collects payload bytes. After an 0xFD, the next
            // byte is XORed with 0xAA, so FD 54 yields 0xFE.
            b.AppendUnixLine("class QueryResponse:");
            b.AppendUnixLine("    def __init__(self, respLine):");
            b.AppendUnixLine("        self.major = -1");
            b.AppendUnixLine("        self.minor = -1");
            b.AppendUnixLine("        self.parse_state = \"SEARCH_HDR\"");
            b.AppendUnixLine("        self.respbuf = bytearray()");
            b.AppendUnixLine("        for b in respLine:");
            b.AppendUnixLine("            if(self.parse_state == \"ESCAPED\"):");
            b.AppendUnixLine("                self.respbuf.append(b ^ 0xAA)");
            b.AppendUnixLine("                self.parse_state = \"INMSG\"");
            b.AppendUnixLine("            elif(self.parse_state == \"INMSG\"):");
            b.AppendUnixLine("                if(b == 0xFD):");
            b.AppendUnixLine("                    self.parse_state = \"ESCAPED\"");
            b.AppendUnixLine("                elif(b == 0xFE):");
            b.AppendUnixLine("                    plen = len(self.respbuf)");
            // A delimiter that arrives while the buffer is empty leaves the state at INMSG, so two
            // delimiters in a row act as one frame start.
            b.AppendUnixLine("                    if(plen != 0):");
            b.AppendUnixLine("                        self.parse_state = \"SEARCH_HDR\"");
            // The last two buffered bytes are the checksum, low byte first, over everything before
            // them; major and minor are set only when it matches, otherwise both stay -1.
            b.AppendUnixLine("                    if(plen >=4):");
            b.AppendUnixLine("                        lminchk = plen - 2");
            b.AppendUnixLine("                        chk = Fletcher16(self.respbuf[0:lminchk])");
            b.AppendUnixLine("");
            b.AppendUnixLine("                        pktchk = self.respbuf[lminchk] & 0xFF");
            b.AppendUnixLine("                        pktchk = ((self.respbuf[lminchk + 1] << 8) & 0xFF00) | pktchk");
            b.AppendUnixLine("");
            b.AppendUnixLine("                        if(pktchk == chk):");
            b.AppendUnixLine("                            self.major = self.respbuf[1] & 0xFF");
            b.AppendUnixLine("                            self.minor = self.respbuf[2] & 0xFF");
            b.AppendUnixLine("                else:");
            b.AppendUnixLine("                    self.respbuf.append(b)");
            b.AppendUnixLine("            else:");
            b.AppendUnixLine("                if(b == 0xFE):");
            b.AppendUnixLine("                    self.parse_state = \"INMSG\"");
            b.AppendUnixLine("");
            // The port is opened with a 0.5 second read timeout, which is what lets readescaped
            // stop when the device goes quiet.
            b.AppendUnixLine("class SerialWrapper:");
            b.AppendUnixLine("    def __init__(self, device, baud, delimiter):");
            b.AppendUnixLine("        self.delim = \"\"");
            b.AppendUnixLine("        if delimiter != None:");
            b.AppendUnixLine("            self.delim = delimiter.encode(\"ascii\", \"ignore\")");
            b.AppendUnixLine("        self.ser = serial.Serial(device, baud, timeout=0.5)");
            b.AppendUnixLine("    def send(self, data):");
            b.AppendUnixLine("        self.ser.write(data.encode(\"ascii\", \"ignore\"))");
            b.AppendUnixLine("        self.ser.flush()");
            b.AppendUnixLine("    def sendRaw(self, data):");
            b.AppendUnixLine("        self.ser.write(data)");
            b.AppendUnixLine("        self.ser.flush()");
            // Reads one byte at a time until a read returns nothing, meaning half a second without
            // data, then parses everything at once. It returns a QueryResponse even when no bytes
            // came, with major and minor left at -1.
            b.AppendUnixLine("    def readescaped(self):");
            b.AppendUnixLine("        raw = bytearray()");
            b.AppendUnixLine("        while True:");
            b.AppendUnixLine("            c = self.ser.read(1)");
            b.AppendUnixLine("            if c:");
            b.AppendUnixLine("                raw += c");
            b.AppendUnixLine("            else:");
            b.AppendUnixLine("                break");
            b.AppendUnixLine("        return QueryResponse(raw)");
            b.AppendUnixLine("    def close(self):");
            b.AppendUnixLine("        self.ser.close()");
            b.AppendUnixLine("");
            // Fletcher-style checksum with both sums starting at 0xFF. Bytes are summed in chunks
            // of at most 20, with an end-around fold after each chunk to keep the sums small, then
            // folded once more. For 40 00 00 00, sum1 ends at 0x13F and sum2 at 0x5FB. The first
            // fold gives 0x40 and 0x100, the second gives 0x40 and 0x01, so the result is 0x0140.
            // An empty array gives 0xFFFF.
            b.AppendUnixLine("def Fletcher16(array):");
            b.AppendUnixLine("    sum1 = 0xFF");
            b.AppendUnixLine("    sum2 = 0xFF");
            b.AppendUnixLine("    chunkSize = 0");
            b.AppendUnixLine("    index = 0");
            b.AppendUnixLine("    length = len(array)");
            b.AppendUnixLine("    while length > 0:");
            b.AppendUnixLine("        if length > 20:");
            b.AppendUnixLine("            chunkSize = 20");
            b.AppendUnixLine("        else:");
            b.AppendUnixLine("            chunkSize = length");
            b.AppendUnixLine("        length -= chunkSize");
            b.AppendUnixLine("        while True:");
            b.AppendUnixLine("            sum1 += array[index]");
            b.AppendUnixLine("            sum2 += sum1");
            b.AppendUnixLine("            index += 1");
            b.AppendUnixLine("            chunkSize -= 1");
            b.AppendUnixLine("            if chunkSize <= 0:");
            b.AppendUnixLine("                break");
            b.AppendUnixLine("");
            b.AppendUnixLine("        sum1 = (sum1 & 0xFF) + (sum1 >> 8)");
            b.AppendUnixLine("        sum2 = (sum2 & 0xFF) + (sum2 >> 8)");
            b.AppendUnixLine("");
            b.AppendUnixLine("    sum1 = (sum1 & 0xFF) + (sum1 >> 8)");
            b.AppendUnixLine("    sum2 = (sum2 & 0xFF) + (sum2 >> 8)");
            b.AppendUnixLine("");
            b.AppendUnixLine("    chk = ((sum2 << 8) | sum1)");
            b.AppendUnixLine("    return chk");
            b.AppendUnixLine("");
            // Any byte equal to the delimiter, 0xFD or 0xFC is sent as 0xFD followed by the byte
            // XOR 0xAA; 0xFE becomes FD 54.
            b.AppendUnixLine("def GetEscaped(b, delim):");
            b.AppendUnixLine("    if(b == delim or b == 0xFD or b == 0xFC):");
            b.AppendUnixLine("        return bytearray([0xFD, b ^ 0xAA])");
            b.AppendUnixLine("    return bytearray([b])");
            b.AppendUnixLine("");
            // The checksum is taken over the unescaped message, and its two bytes are appended
            // after the escaped payload without being escaped themselves.
            b.AppendUnixLine("def EscapeAndDelimit(msg, delim):");
            b.AppendUnixLine("    linemsg=bytearray([delim])");
            b.AppendUnixLine("");
            b.AppendUnixLine("    chk = Fletcher16(msg)");
            b.AppendUnixLine("    chk=Fletcher16(msg)");
            b.AppendUnixLine("");
            b.AppendUnixLine("    for b in msg:");
            b.AppendUnixLine("        for be in GetEscaped(b, delim):");
            b.AppendUnixLine("            linemsg.append(be)");
            b.AppendUnixLine("");
            b.AppendUnixLine("    chkarray=bytearray([chk & 0xFF,(chk >> 8) & 0xFF])    ");
            b.AppendUnixLine("    for c in chkarray:");
            b.AppendUnixLine("        linemsg.append(c)");
            b.AppendUnixLine("");
            b.AppendUnixLine("    linemsg.append(delim)");
            b.AppendUnixLine("    return linemsg");
            b.AppendUnixLine("");
            // Builds the fixed version query without escaping. Its bytes, 40 00 00 00 plus
            // checksum 40 01, contain no 0xFE, 0xFD or 0xFC, so the frame on the wire is FE 40 00
            // 00 00 40 01 FE.
            b.AppendUnixLine("def GetQueryMsg(delim):");
            b.AppendUnixLine("    msg = bytearray([0x40, 0, 0, 0])");
            b.AppendUnixLine("    chk=Fletcher16(msg)");
            b.AppendUnixLine("    chkarray = bytearray([chk & 0xFF,(chk >> 8) & 0xFF])");
            b.AppendUnixLine("    for c in chkarray:");
            b.AppendUnixLine("        msg.append(c)");
            b.AppendUnixLine("    msg.insert(0,delim)");
            b.AppendUnixLine("    msg.append(delim)");
            b.AppendUnixLine("    return msg");
            b.AppendUnixLine("");
            // The serial device path comes from the first command-line argument, and the port runs
            // at 625000 baud.
            b.AppendUnixLine("def main(argv=None):");
            b.AppendUnixLine("    # Constants");
            b.AppendUnixLine("    DELIM = 0xFE");
            b.AppendUnixLine("");
            b.AppendUnixLine("    if argv is None:");
            b.AppendUnixLine("        argv = sys.argv");
            b.AppendUnixLine("");
            b.AppendUnixLine("    serdev = sys.argv[1]");
            b.AppendUnixLine("");
            b.AppendUnixLine("    sport = SerialWrapper(serdev, 625000, None)");
            b.AppendUnixLine("");
            b.AppendUnixLine("    tries = 3");
            b.AppendUnixLine("    resp = None");
            b.AppendUnixLine("    version_major = -1");
            b.AppendUnixLine("    version_minor = -1");
            // Each pass sends a query and then polls for a response. When a response object comes
            // back, its major and minor are copied and poll_count stays above zero, which ends the
            // outer loop.
            b.AppendUnixLine("    while tries > 0:");
            b.AppendUnixLine("        sport.sendRaw(GetQueryMsg(DELIM))");
            b.AppendUnixLine("        poll_count = 2");
            b.AppendUnixLine("        while poll_count > 0:");
            b.AppendUnixLine("            # readline has 1 second timeout");
            b.AppendUnixLine("            resp = sport.readescaped()");
            b.AppendUnixLine("            if resp == None:");
            b.AppendUnixLine("                poll_count -= 1");
            b.AppendUnixLine("            else:");
            b.AppendUnixLine("                version_major = resp.major");
            b.AppendUnixLine("                version_minor = resp.minor");
            b.AppendUnixLine("                break");
            b.AppendUnixLine("");
            b.AppendUnixLine("        if poll_count > 0:");
            b.AppendUnixLine("            break  # version returned");
            b.AppendUnixLine("");
            b.AppendUnixLine("    sport.close()");
            b.AppendUnixLine("");
            // If no valid frame was parsed, the printed line reads Version: -1.-1, because major
            // and minor keep their initial values.
            b.AppendUnixLine("    if tries == 0:");
            b.AppendUnixLine("        print(\"ERROR: Unable to query version value!\")");
            b.AppendUnixLine("        return 1");
            b.AppendUnixLine("");
            b.AppendUnixLine("    print(\"Version: \" + str( version_major) + \".\" + str( version_minor))");
            b.AppendUnixLine("");
            b.AppendUnixLine("    return 0");
            b.AppendUnixLine("");
            // Runs main only when the script is executed directly; its return value becomes the
            // process exit status.
            b.AppendUnixLine("if __name__ == \"__main__\":");
            b.AppendUnixLine("    sys.exit(main())");
            return b.ToString();
        }
    }
}
