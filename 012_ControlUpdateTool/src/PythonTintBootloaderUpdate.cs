/*
 * Builds the full text of a Python 2 script that updates a serial-attached device's firmware
 * through its bootloader and reads, backs up and rewrites two calibration gains. GetFileContents
 * appends the script to a StringBuilder one line at a time, in order, and returns the joined text.
 * Filename holds the name the script is meant to be saved under. The class keeps no state, so each
 * call builds a fresh copy. Inside the script, main reads the gains and keeps a backup file. It
 * then optionally runs the bootloader sequence in UpdateFirmware and writes gains back through
 * AssignGains.
 */
using System.Linq;
using System.Text;
using Solsarel.Core;

namespace ControlUpdateTool
{
    /// <summary>
    /// The class has no fields except a constant. All behaviour lives in the string literals below,
    /// so changing the protocol means editing those literals and keeping the Python indentation
    /// inside each one exact.
    /// </summary>
    public static class PythonTintBootloaderUpdate
    {
        /// <summary>
        /// Name under which callers can save the generated script; GetFileContents itself does not
        /// use it.
        /// </summary>
        public const string Filename = "thc-bl.py";

        /// <summary>
        /// Each call to AppendUnixLine adds one script line, so the order of calls is the order of
        /// lines in the script. The leading spaces inside each literal are Python block
        /// indentation; shifting or dropping one changes or breaks the script.
        /// </summary>
        public static string GetFileContents()
        {
            // The builder only collects text; nothing is written to disk here.
            StringBuilder py = new StringBuilder();

            py.AppendUnixLine("# This program is used to update a SOLSAREL Torch Interface");
            py.AppendUnixLine("# that has already been programmed at the factory.");
            py.AppendUnixLine("# It will report a failure if there is no functioning");
            py.AppendUnixLine("# application loaded on the Torch Interface.");
            // These are Python 2 modules. ConfigParser with that capitalisation and xrange further
            // down exist only in Python 2, and serial comes from the pyserial package, which must
            // be installed where the script runs.
            py.AppendUnixLine("import sys");
            py.AppendUnixLine("import argparse");
            py.AppendUnixLine("import struct");
            py.AppendUnixLine("import serial");
            py.AppendUnixLine("import io");
            py.AppendUnixLine("import os");
            py.AppendUnixLine("import ConfigParser");
            py.AppendUnixLine("from time import sleep");
            py.AppendUnixLine("from os import path");
            py.AppendUnixLine("");
            // QueryResponse decodes a binary reply from the device with a small state machine.
            // SEARCH_HDR skips bytes until the 0xFE delimiter, INMSG collects payload bytes, and
            // ESCAPED restores the byte after a 0xFD marker. address stays None and value stays
            // 0.0 unless a frame passes its checksum.
            py.AppendUnixLine("class QueryResponse:");
            py.AppendUnixLine("    def __init__(self, respLine):");
            py.AppendUnixLine("        self.address = None");
            py.AppendUnixLine("        self.value = 0.0");
            py.AppendUnixLine("        self.parse_state = \"SEARCH_HDR\"");
            py.AppendUnixLine("        self.respbuf = bytearray()");
            py.AppendUnixLine("        for b in respLine:");
            // An escaped byte is restored by XOR with 0xAA. For example, the pair 0xFD 0x54
            // decodes to 0x54 ^ 0xAA = 0xFE, so a delimiter value can travel inside a payload.
            // This mirrors GetEscaped on the sending side.
            py.AppendUnixLine("            if(self.parse_state == \"ESCAPED\"):");
            py.AppendUnixLine("                self.respbuf.append(b ^ 0xAA)");
            py.AppendUnixLine("                self.parse_state = \"INMSG\"");
            py.AppendUnixLine("            elif(self.parse_state == \"INMSG\"):");
            py.AppendUnixLine("                if(b == 0xFD):");
            py.AppendUnixLine("                    self.parse_state = \"ESCAPED\"");
            // A 0xFE inside a message closes it. If the buffer is still empty, as when two
            // delimiters arrive back to back, the state stays INMSG and the second 0xFE acts as
            // the opening one.
            py.AppendUnixLine("                elif(b == 0xFE):");
            py.AppendUnixLine("                    plen = len(self.respbuf)");
            py.AppendUnixLine("                    if(plen != 0):");
            py.AppendUnixLine("                        self.parse_state = \"SEARCH_HDR\"");
            // Frames of four or more bytes are checked: the last two bytes are a little-endian
            // Fletcher16 over the bytes before them. For example, a 10-byte buffer gives lminchk
            // 8, a checksum over bytes 0 to 7, and a stored value of respbuf[8] | respbuf[9] << 8.
            py.AppendUnixLine("                    if(plen >=4):");
            py.AppendUnixLine("                        lminchk = plen - 2");
            py.AppendUnixLine("                        chk = Fletcher16(self.respbuf[0:lminchk])");
            py.AppendUnixLine("");
            py.AppendUnixLine("                        pktchk = self.respbuf[lminchk] & 0xFF");
            py.AppendUnixLine("                        pktchk = ((self.respbuf[lminchk + 1] << 8) & 0xFF00) | pktchk");
            py.AppendUnixLine("");
            py.AppendUnixLine("                        if(pktchk == chk):");
            // On a checksum match, byte 1 is taken as the register address and bytes 2 to 5 as a
            // little-endian 32-bit float. Byte 0, the command code, is not kept.
            py.AppendUnixLine("                            self.address = self.respbuf[1]");
            py.AppendUnixLine("                            self.value = struct.unpack('<f', self.respbuf[2:6])[0]");
            py.AppendUnixLine("                else:");
            py.AppendUnixLine("                    self.respbuf.append(b)");
            py.AppendUnixLine("            else:");
            // Outside a message, every byte other than 0xFE is dropped, so noise before the first
            // delimiter is ignored.
            py.AppendUnixLine("                if(b == 0xFE):");
            py.AppendUnixLine("                    self.parse_state = \"INMSG\"");
            py.AppendUnixLine("");
            // FirmwareFile parses the update file held in memory. The layout is an 8-byte format
            // tag, then a little-endian 32-bit count at offset 8, then one or two little-endian
            // 32-bit CRC words, then 44-byte records that UpdateFirmware sends unchanged.
            py.AppendUnixLine("class FirmwareFile:");
            py.AppendUnixLine("    def __init__(self, rawdata):");
            // The two accepted 8-byte tags select file_version 10 or 11, which decides whether a
            // second CRC word is present.
            py.AppendUnixLine("        BL_FILE_STRING_V10 = \"JDSQBL10\".encode(\"ascii\", \"ignore\")");
            py.AppendUnixLine("        BL_FILE_STRING_V11 = \"JDSQBL11\".encode(\"ascii\", \"ignore\")");
            py.AppendUnixLine("        self.datalength = 0");
            py.AppendUnixLine("        self.datarecords = None");
            py.AppendUnixLine("        self.file_version = 0");
            py.AppendUnixLine("        self.droffset = 0");
            py.AppendUnixLine("        self.datacrcv10 = None");
            py.AppendUnixLine("        self.datacrcv11 = None");
            py.AppendUnixLine("");
            py.AppendUnixLine("        # Get the file format magic string");
            py.AppendUnixLine("        magic = str(rawdata[0:8]).encode(\"ascii\", \"ignore\")");
            py.AppendUnixLine("");
            py.AppendUnixLine("        if magic == BL_FILE_STRING_V10:");
            py.AppendUnixLine("            self.file_version = 10");
            py.AppendUnixLine("        elif magic == BL_FILE_STRING_V11:");
            py.AppendUnixLine("            self.file_version = 11");
            // On an unknown tag the constructor returns early, leaving file_version 0, datalength
            // 0 and datarecords None. UpdateFirmware then stops at its version comparison, because
            // any recognised bootloader reports 10 or 11, which is greater than 0.
            py.AppendUnixLine("        else:");
            py.AppendUnixLine("            print(\"ERROR: Unsupported henx file format\")");
            py.AppendUnixLine("            return");
            py.AppendUnixLine("");
            py.AppendUnixLine("        # Grab the length");
            // This count, not the number of sliced records, is what UpdateFirmware loops over and
            // shows as the record total.
            py.AppendUnixLine("        self.datalength = struct.unpack('<L', rawdata[8:12])[0]");
            py.AppendUnixLine("");
            py.AppendUnixLine("        # CRCs calculated based on FW version");
            // The first CRC word always sits at offset 12 and records start at 16. Version 11
            // files carry a second CRC word at 16, which moves the records to offset 20.
            py.AppendUnixLine("        self.datacrcv10 = struct.unpack('<L', rawdata[12:16])[0]");
            py.AppendUnixLine("        self.droffset = 16");
            py.AppendUnixLine("");
            py.AppendUnixLine("        datacrcv11 = 0");
            py.AppendUnixLine("        if self.file_version == 11:");
            py.AppendUnixLine("            self.datacrcv11 = struct.unpack('<L', rawdata[16:20])[0]");
            py.AppendUnixLine("            self.droffset += 4");
            py.AppendUnixLine("");
            py.AppendUnixLine("        # Split the data records");
            // Records are cut in 44-byte steps starting at droffset, and each slice is sent as is.
            // xrange ties this line to Python 2.
            py.AppendUnixLine("        self.datarecords = [rawdata[i:i+44] for i in xrange(self.droffset, len(rawdata) - self.droffset, 44)]");
            py.AppendUnixLine("");
            // GainPair holds the two values that QueryGain reads from address 1 (B) and address 2
            // (M). Both start at -1, so an unread pair is invalid. is_valid checks only M, which
            // must lie strictly between 0.0 and 0.1. For example, M = 0.05 passes, while M = 0.1
            // or -1 fails; B is never range-checked.
            py.AppendUnixLine("class GainPair:");
            py.AppendUnixLine("    def __init__(self):");
            py.AppendUnixLine("        self.B = -1");
            py.AppendUnixLine("        self.M = -1");
            py.AppendUnixLine("    def is_valid(self):");
            py.AppendUnixLine("        if (self.M > 0.0) and (self.M < 0.1):");
            py.AppendUnixLine("            return True");
            py.AppendUnixLine("        else:");
            py.AppendUnixLine("            return False");
            py.AppendUnixLine("    def print_gains(self, heading, prefix):");
            py.AppendUnixLine("        print(heading)");
            py.AppendUnixLine("        print(prefix + \"B: \" + str(self.B))");
            py.AppendUnixLine("        print(prefix + \"M: \" + str(self.M))");
            py.AppendUnixLine("        print(prefix + \"Valid: \" + str(self.is_valid()))");
            py.AppendUnixLine("");
            // SerialResponse reads one text line from the bootloader, where '+' marks
            // acknowledgement. hasAck is True when any '+' appears. response is then the first
            // non-empty piece after splitting on '+'. For example, '+1A2B' gives '1A2B', while a
            // bare '+' leaves nothing, so the whole line is kept. Without '+', response stays
            // None.
            py.AppendUnixLine("class SerialResponse:");
            py.AppendUnixLine("    def __init__(self, respLine):");
            py.AppendUnixLine("        self.response = None");
            py.AppendUnixLine("        respascii = str(respLine).encode(\"ascii\", \"ignore\")");
            py.AppendUnixLine("        ackascii = \"+\".encode(\"ascii\", \"ignore\")");
            py.AppendUnixLine("        self.hasAck = ackascii in respascii");
            py.AppendUnixLine("");
            py.AppendUnixLine("        if(self.hasAck):");
            // Under Python 2, filter returns a list, which the len call below needs; filter(None,
            // ...) drops the empty pieces next to each '+'.
            py.AppendUnixLine("            resparr = filter(None, respascii.split(ackascii))");
            py.AppendUnixLine("            if len(resparr) > 0:");
            py.AppendUnixLine("                self.response = resparr[0]");
            py.AppendUnixLine("            else:");
            py.AppendUnixLine("                self.response = respascii");
            py.AppendUnixLine("");
            // SerialWrapper owns one pyserial port opened with a 0.5 second read timeout. A
            // one-byte read returns empty once that time passes with no data, and both readers use
            // this to detect the end of a reply. A new wrapper is opened per phase, because the
            // bootloader text link runs at 57600 baud and the binary link at 625000.
            py.AppendUnixLine("class SerialWrapper:");
            py.AppendUnixLine("    def __init__(self, device, baud, delimiter):");
            // Only readline uses delim, and the script calls readline only on the port opened with
            // CR LF.
            py.AppendUnixLine("        self.delim = \"\"");
            py.AppendUnixLine("        if delimiter != None:");
            py.AppendUnixLine("            self.delim = delimiter.encode(\"ascii\", \"ignore\")");
            py.AppendUnixLine("        self.ser = serial.Serial(device, baud, timeout=0.5)");
            // send encodes an ASCII command string, while sendRaw writes a bytearray unchanged for
            // binary frames and firmware records. Both flush before returning, so the whole
            // command has been handed off before a reply is read.
            py.AppendUnixLine("    def send(self, data):");
            py.AppendUnixLine("        self.ser.write(data.encode(\"ascii\", \"ignore\"))");
            py.AppendUnixLine("        self.ser.flush()");
            py.AppendUnixLine("    def sendRaw(self, data):");
            py.AppendUnixLine("        self.ser.write(data)");
            py.AppendUnixLine("        self.ser.flush()");
            // readline returns a SerialResponse for the text before the delimiter. If any single
            // read times out, even partway through a line, it returns None and the partial bytes
            // are discarded. Callers count that as a failed try.
            py.AppendUnixLine("    def readline(self):");
            py.AppendUnixLine("        line = bytearray()");
            py.AppendUnixLine("        while True:");
            py.AppendUnixLine("            c = self.ser.read(1)");
            py.AppendUnixLine("            if c:");
            py.AppendUnixLine("                line += c");
            // The end of the buffer is compared with the delimiter after each byte. With CR LF,
            // the loop stops as soon as the last two bytes are '\r\n'.
            py.AppendUnixLine("                if line[-len(self.delim):] == self.delim:");
            py.AppendUnixLine("                    break");
            py.AppendUnixLine("            else:");
            py.AppendUnixLine("                return None");
            py.AppendUnixLine("        return SerialResponse(line.split(self.delim)[0])");
            // readescaped keeps reading until a 0.5 second gap with no byte, then parses
            // everything received as one QueryResponse. It always returns an object. After silence
            // that object's address is None, which the callers' address comparisons treat as a
            // mismatch.
            py.AppendUnixLine("    def readescaped(self):");
            py.AppendUnixLine("        raw = bytearray()");
            py.AppendUnixLine("        while True:");
            py.AppendUnixLine("            c = self.ser.read(1)");
            py.AppendUnixLine("            if c:");
            py.AppendUnixLine("                raw += c");
            py.AppendUnixLine("            else:");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("        return QueryResponse(raw)");
            py.AppendUnixLine("    def close(self):");
            py.AppendUnixLine("        self.ser.close()");
            py.AppendUnixLine("");
            py.AppendUnixLine("def printstatus(message):");
            py.AppendUnixLine("    print(message)");
            py.AppendUnixLine("");
            // recordno arrives 1-based from UpdateFirmware. isretry changes only the leading word,
            // giving for example 'Retrying record 3 of 120'.
            py.AppendUnixLine("def printprogress(recordno, recordmax, isretry=False):");
            py.AppendUnixLine("    rcdmsg = \" record \" + str(recordno) + \" of \" + str(recordmax)");
            py.AppendUnixLine("    if isretry:");
            py.AppendUnixLine("        print(\"Retrying\" + rcdmsg)");
            py.AppendUnixLine("    else:");
            py.AppendUnixLine("        print(\"Sending\" + rcdmsg)");
            py.AppendUnixLine("");
            // Fletcher16 gives the 16-bit checksum used in the binary frames. Both sums start at
            // 0xFF and are folded after each block of up to 20 bytes, then folded once more; sum2
            // forms the high byte and sum1 the low byte. For one byte 0x01: sum1 = 0x100 and sum2
            // = 0x1FF, folded to 0x01 and 0x100, then to 0x01 and 0x01, giving 0x0101. An empty
            // array gives 0xFFFF.
            py.AppendUnixLine("def Fletcher16(array):");
            py.AppendUnixLine("    sum1 = 0xFF");
            py.AppendUnixLine("    sum2 = 0xFF");
            py.AppendUnixLine("    chunkSize = 0");
            py.AppendUnixLine("    index = 0");
            py.AppendUnixLine("    length = len(array)");
            py.AppendUnixLine("    while length > 0:");
            py.AppendUnixLine("        if length > 20:");
            py.AppendUnixLine("            chunkSize = 20");
            py.AppendUnixLine("        else:");
            py.AppendUnixLine("            chunkSize = length");
            py.AppendUnixLine("        length -= chunkSize");
            // The inner loop adds one byte per pass and runs at least once. chunkSize is at least
            // 1 here, because the outer loop runs only while bytes remain.
            py.AppendUnixLine("        while True:");
            py.AppendUnixLine("            sum1 += array[index]");
            py.AppendUnixLine("            sum2 += sum1");
            py.AppendUnixLine("            index += 1");
            py.AppendUnixLine("            chunkSize -= 1");
            py.AppendUnixLine("            if chunkSize <= 0:");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("");
            // Folding adds everything above bit 7 back into the low byte, which keeps each sum
            // small before the next block is added.
            py.AppendUnixLine("        sum1 = (sum1 & 0xFF) + (sum1 >> 8)");
            py.AppendUnixLine("        sum2 = (sum2 & 0xFF) + (sum2 >> 8)");
            py.AppendUnixLine("");
            py.AppendUnixLine("    sum1 = (sum1 & 0xFF) + (sum1 >> 8)");
            py.AppendUnixLine("    sum2 = (sum2 & 0xFF) + (sum2 >> 8)");
            py.AppendUnixLine("");
            py.AppendUnixLine("    chk = ((sum2 << 8) | sum1)");
            py.AppendUnixLine("    return chk");
            py.AppendUnixLine("");
            // A byte equal to the delimiter, 0xFD or 0xFC is sent as 0xFD followed by the byte XOR
            // 0xAA, so none of these values appears bare inside a frame. For example, 0xFD becomes
            // 0xFD 0x57.
            py.AppendUnixLine("def GetEscaped(b, delim):");
            py.AppendUnixLine("    if(b == delim or b == 0xFD or b == 0xFC):");
            py.AppendUnixLine("        return bytearray([0xFD, b ^ 0xAA])");
            py.AppendUnixLine("    return bytearray([b])");
            py.AppendUnixLine("");
            // EscapeAndDelimit builds a frame in this order: opening delimiter, escaped payload,
            // two checksum bytes, closing delimiter. GetSetCalMsg relies on it for frames whose
            // float bytes can take any value.
            py.AppendUnixLine("def EscapeAndDelimit(msg, delim):");
            py.AppendUnixLine("    linemsg=bytearray([delim])");
            py.AppendUnixLine("");
            // The checksum covers the payload before escaping. That matches QueryResponse, which
            // checks it after unescaping.
            py.AppendUnixLine("    chk = Fletcher16(msg)");
            py.AppendUnixLine("    chk=Fletcher16(msg)");
            py.AppendUnixLine("");
            py.AppendUnixLine("    for b in msg:");
            py.AppendUnixLine("        for be in GetEscaped(b, delim):");
            py.AppendUnixLine("            linemsg.append(be)");
            py.AppendUnixLine("");
            // The checksum goes low byte first, the order QueryResponse reads it back in.
            py.AppendUnixLine("    chkarray=bytearray([chk & 0xFF,(chk >> 8) & 0xFF])    ");
            py.AppendUnixLine("    for c in chkarray:");
            py.AppendUnixLine("        linemsg.append(c)");
            py.AppendUnixLine("");
            py.AppendUnixLine("    linemsg.append(delim)");
            py.AppendUnixLine("    return linemsg");
            py.AppendUnixLine("");
            // GetSetCalMsg builds command 0x4: the address byte followed by the value packed as a
            // 4-byte little-endian float. That makes six payload bytes before framing.
            py.AppendUnixLine("def GetSetCalMsg(address, delim, value):");
            py.AppendUnixLine("    msg=bytearray([0x4, address])");
            py.AppendUnixLine("    for vf in struct.pack('<f', value):");
            py.AppendUnixLine("        msg.append(vf)");
            py.AppendUnixLine("    return EscapeAndDelimit(msg, delim)");
            py.AppendUnixLine("");
            // GetQueryMsg builds command 0x8 for one address, padded with two zero bytes, and
            // appends the checksum low byte first between delimiters. For address 1 the result is
            // FE 08 01 00 00, then two checksum bytes, then FE. It applies no escaping.
            py.AppendUnixLine("def GetQueryMsg(address, delim):");
            py.AppendUnixLine("    msg = bytearray([0x8, address, 0, 0])");
            py.AppendUnixLine("    chk=Fletcher16(msg)");
            py.AppendUnixLine("    chkarray = bytearray([chk & 0xFF,(chk >> 8) & 0xFF])");
            py.AppendUnixLine("    for c in chkarray:");
            py.AppendUnixLine("        msg.append(c)");
            py.AppendUnixLine("    msg.insert(0,delim)");
            py.AppendUnixLine("    msg.append(delim)");
            py.AppendUnixLine("    return msg");
            py.AppendUnixLine("");
            // Command 0x10 with three zero bytes, framed the same way as a query. It carries no
            // address, and SaveGains sends it only after both gains have been set.
            py.AppendUnixLine("def GetSaveCalMsg(delim):");
            py.AppendUnixLine("    msg = bytearray([0x10, 0, 0, 0])");
            py.AppendUnixLine("    chk=Fletcher16(msg)");
            py.AppendUnixLine("    chkarray = bytearray([chk & 0xFF,(chk >> 8) & 0xFF])");
            py.AppendUnixLine("    for c in chkarray:");
            py.AppendUnixLine("        msg.append(c)");
            py.AppendUnixLine("    msg.insert(0,delim)");
            py.AppendUnixLine("    msg.append(delim)");
            py.AppendUnixLine("    return msg");
            py.AppendUnixLine("");
            // UpdateFirmware runs the bootloader session in this order: reach the bootloader and
            // read its version, check the device ID, erase, enter write mode, send every record,
            // compare the CRC, then unlock. The 57600 baud port opened in the first step is reused
            // throughout. A step that fails prints an error and returns 1; success closes the
            // port, waits 3 seconds and returns 0.
            py.AppendUnixLine("def UpdateFirmware(serdev, firmware_data):");
            // Expected reply texts, compared byte for byte with SerialResponse.response.
            py.AppendUnixLine("    STM32F410RB_ID = \"458\".encode(\"ascii\", \"ignore\")");
            py.AppendUnixLine("    BL_ID_STRING_V1 = \"JD2BL STM32 V1\".encode(\"ascii\", \"ignore\")");
            py.AppendUnixLine("    BL_ID_STRING_V11 = \"JD2BL STM32 V11\".encode(\"ascii\", \"ignore\")");
            py.AppendUnixLine("    device_version = 0");
            py.AppendUnixLine("");
            py.AppendUnixLine("    # Reset device to bootloader");
            // This loop has no retry limit. It repeats the reset burst and three '?' queries until
            // an acknowledged reply arrives, then stops at once if that reply is not a known
            // bootloader version.
            py.AppendUnixLine("    while True:");
            py.AppendUnixLine("        print(\"Moving device to bootloader mode...\")");
            py.AppendUnixLine("        # We've got to spam to get back to bootloader");
            py.AppendUnixLine("        sport = SerialWrapper(serdev, 625000, None)");
            // Three 0xFC bytes go out at the binary 625000 baud. The port is closed in between so
            // that reopening at 57600 takes the new speed.
            py.AppendUnixLine("        sport.sendRaw(bytearray([0xFC, 0xFC, 0xFC]))");
            py.AppendUnixLine("        sport.close()");
            py.AppendUnixLine("        tries = 3");
            py.AppendUnixLine("        resp = None");
            // CR LF is the line end that readline waits for on this text link.
            py.AppendUnixLine("        sport = SerialWrapper(serdev, 57600, \"\\r\" + \"\\n\")");
            py.AppendUnixLine("        found = 0");
            py.AppendUnixLine("        while tries > 0:");
            py.AppendUnixLine("            printstatus(\"Querying BL version (\" + str(tries) + \")\")");
            py.AppendUnixLine("            sport.send(\"?\")");
            py.AppendUnixLine("            resp = sport.readline()");
            py.AppendUnixLine("            if resp != None and resp.hasAck:");
            // The bootloader version chooses which CRC word from the file is compared later. crc
            // is assigned only here and read at the CRC step.
            py.AppendUnixLine("                if resp.response == BL_ID_STRING_V1:");
            py.AppendUnixLine("                    device_version = 10");
            py.AppendUnixLine("                    crc = firmware_data.datacrcv10");
            py.AppendUnixLine("                elif resp.response == BL_ID_STRING_V11:");
            py.AppendUnixLine("                    device_version = 11");
            py.AppendUnixLine("                    crc = firmware_data.datacrcv11");
            py.AppendUnixLine("                else:");
            py.AppendUnixLine("                    print(\"ERROR: Firmware version incompatible with bootloader\")");
            py.AppendUnixLine("                    return 1");
            py.AppendUnixLine("");
            // A file older than the bootloader is refused. A version 11 bootloader needs a version
            // 11 file, while a version 10 bootloader accepts either.
            py.AppendUnixLine("                if device_version > firmware_data.file_version:");
            py.AppendUnixLine("                    print(\"ERROR: Firmware file not compatible with device version\")");
            py.AppendUnixLine("                    return 1");
            py.AppendUnixLine("                # Valid device firmware responded");
            py.AppendUnixLine("                found = 1");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("            else:");
            py.AppendUnixLine("                tries -= 1");
            // found stays 0 after three missing or unacknowledged answers; the port is then closed
            // and the whole reset sequence starts again.
            py.AppendUnixLine("        if found > 0:");
            py.AppendUnixLine("            break");
            py.AppendUnixLine("        sport.close()");
            py.AppendUnixLine("");
            py.AppendUnixLine("    # Check the device ID");
            // This step reuses the port left open by the loop above. A break leaves tries above 0,
            // so tries reaching 0 means all three answers were missing or wrong.
            py.AppendUnixLine("    tries = 3");
            py.AppendUnixLine("    resp = None");
            py.AppendUnixLine("    while tries > 0:");
            py.AppendUnixLine("        printstatus(\"Validating device ID (\" + str(tries) + \")\")");
            py.AppendUnixLine("        sport.send(\"#\")");
            py.AppendUnixLine("        resp = sport.readline()");
            // Only an acknowledged reply equal to the expected ID counts; any other answer uses up
            // a try.
            py.AppendUnixLine("        if resp != None and resp.hasAck and resp.response == STM32F410RB_ID:");
            py.AppendUnixLine("            # Valid device id responded");
            py.AppendUnixLine("            break");
            py.AppendUnixLine("        else:");
            py.AppendUnixLine("            tries -= 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("    if tries == 0:");
            py.AppendUnixLine("        print(\"ERROR: Incompatible device ID found\")");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("    # Erase the device");
            py.AppendUnixLine("    tries = 3");
            py.AppendUnixLine("    resp = None");
            py.AppendUnixLine("    while tries > 0:");
            py.AppendUnixLine("        printstatus(\"Erasing device...\")");
            py.AppendUnixLine("        sport.send(\"jdsqe\")");
            // Each erase command allows up to two readline calls that return None before the
            // command is sent again. An acknowledgement ends both loops.
            py.AppendUnixLine("        poll_count = 2");
            py.AppendUnixLine("        while poll_count > 0:");
            py.AppendUnixLine("            # readline has 1 second timeout");
            py.AppendUnixLine("            resp = sport.readline()");
            py.AppendUnixLine("            if resp == None:");
            py.AppendUnixLine("                poll_count -= 1");
            py.AppendUnixLine("            elif resp.hasAck:");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("            else:");
            py.AppendUnixLine("                tries -= 1");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("");
            py.AppendUnixLine("        if poll_count > 0:");
            py.AppendUnixLine("            break  # ack received for erase");
            py.AppendUnixLine("");
            py.AppendUnixLine("    if tries == 0:");
            py.AppendUnixLine("        print(\"ERROR: Unable to erase device\")");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("");
            // Write mode must be acknowledged before any record is sent; records then go out on
            // the same port as raw bytes.
            py.AppendUnixLine("    # Enter writing mode");
            py.AppendUnixLine("    tries = 3");
            py.AppendUnixLine("    resp = None");
            py.AppendUnixLine("    while tries > 0:");
            py.AppendUnixLine("        printstatus(\"Initializing write...\")");
            py.AppendUnixLine("        sport.send(\"jdsqw\")");
            py.AppendUnixLine("        resp = sport.readline()");
            py.AppendUnixLine("        if resp != None and resp.hasAck:");
            py.AppendUnixLine("            break");
            py.AppendUnixLine("        else:");
            py.AppendUnixLine("            tries -= 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("    if tries == 0:");
            py.AppendUnixLine("        print(\"ERROR: Unable to initiate writing device\")");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("");
            // Each record is sent raw and needs an acknowledged text line before dataindex
            // advances. A missing or unacknowledged reply resends the same record, up to three
            // times.
            py.AppendUnixLine("    # Send the records");
            py.AppendUnixLine("    dataindex = 0");
            py.AppendUnixLine("    while dataindex < firmware_data.datalength:");
            py.AppendUnixLine("        tries = 3");
            py.AppendUnixLine("        resp = None");
            py.AppendUnixLine("        while tries > 0:");
            // (tries < 3) becomes True from the second attempt onward, switching the message to
            // 'Retrying'. dataindex + 1 shows the record number counting from 1.
            py.AppendUnixLine("            printprogress(dataindex + 1, firmware_data.datalength, (tries < 3))");
            py.AppendUnixLine("            data = firmware_data.datarecords[dataindex]");
            py.AppendUnixLine("            sport.sendRaw(data)");
            py.AppendUnixLine("            resp = sport.readline()");
            py.AppendUnixLine("            if resp != None and resp.hasAck:");
            py.AppendUnixLine("                dataindex += 1");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("            else:");
            py.AppendUnixLine("                tries -= 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("        # Check for record write failure");
            // The message reports dataindex, which counts from 0, for the record that ran out of
            // tries.
            py.AppendUnixLine("        if tries == 0:");
            py.AppendUnixLine("            print(\"ERROR: Exceeded retry count writing record \" + str(dataindex) + \" to device\")");
            py.AppendUnixLine("            return 1        ");
            py.AppendUnixLine("");
            py.AppendUnixLine("    # Validate the CRC. We pause first to let BL get back into ascii mode");
            py.AppendUnixLine("    printstatus(\"Validating CRC...\")");
            py.AppendUnixLine("    sleep(3)");
            py.AppendUnixLine("    tries = 3");
            py.AppendUnixLine("    resp = None");
            py.AppendUnixLine("    while tries > 0:");
            py.AppendUnixLine("        sport.send(\"c\")");
            py.AppendUnixLine("        resp = sport.readline()");
            py.AppendUnixLine("        if resp != None and resp.hasAck:");
            py.AppendUnixLine("            if resp.response != None:");
            // The CRC arrives as hex text after '+'. A negative result from a leading '-' is
            // brought into the unsigned 32-bit range by adding 2^32. For example, -1 becomes
            // 0xFFFFFFFF, which matches the '<L' value read from the file.
            py.AppendUnixLine("                crcresp = int(resp.response, 16)");
            py.AppendUnixLine("                if crcresp < 0:");
            py.AppendUnixLine("                    crcresp += (1 << 32)");
            py.AppendUnixLine("                if crc == crcresp:");
            py.AppendUnixLine("                    break");
            // tries drops after every pass that does not break, so a missing, unacknowledged or
            // mismatched reply each costs one try; a matching CRC breaks out first.
            py.AppendUnixLine("        tries -= 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("    if tries == 0:");
            py.AppendUnixLine("        print(\"ERROR: CRC response invalid\")");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("");
            // Unlock is the last bootloader command. After it is acknowledged, the port is closed
            // and the session ends.
            py.AppendUnixLine("    # Unlock the device");
            py.AppendUnixLine("    printstatus(\"Unlocking device...\")");
            py.AppendUnixLine("    tries = 3");
            py.AppendUnixLine("    resp = None");
            py.AppendUnixLine("    while tries > 0:");
            py.AppendUnixLine("        sport.send(\"u\")");
            py.AppendUnixLine("        resp = sport.readline()");
            py.AppendUnixLine("        if resp != None and resp.hasAck:");
            py.AppendUnixLine("            break");
            py.AppendUnixLine("        else:");
            py.AppendUnixLine("            tries -= 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("    if tries == 0:");
            py.AppendUnixLine("        print(\"ERROR: Unable to unlock device\")");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("    sport.close()");
            py.AppendUnixLine("");
            py.AppendUnixLine("    sleep(3)");
            py.AppendUnixLine("    return 0");
            py.AppendUnixLine("");
            // SaveGains opens its own binary 625000 baud port, sends the save frame and looks for
            // a decoded reply. It returns 1 when tries run out.
            py.AppendUnixLine("def SaveGains(serdev, delim):");
            py.AppendUnixLine("    sport = SerialWrapper(serdev, 625000, None)");
            py.AppendUnixLine("    tries = 3");
            py.AppendUnixLine("    resp = None");
            py.AppendUnixLine("    while tries > 0:");
            py.AppendUnixLine("        printstatus(\"Saving gain values...\")");
            py.AppendUnixLine("        sport.sendRaw(GetSaveCalMsg(delim))");
            py.AppendUnixLine("        poll_count = 2");
            py.AppendUnixLine("        while poll_count > 0:");
            py.AppendUnixLine("            # readline has 1 second timeout");
            py.AppendUnixLine("            resp = sport.readescaped()");
            py.AppendUnixLine("            if resp == None:");
            py.AppendUnixLine("                poll_count -= 1");
            // A decoded reply with address byte 1 is taken as the device's acknowledgement of the
            // save.
            py.AppendUnixLine("            elif resp.address == 1:");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("            else:");
            py.AppendUnixLine("                tries -= 1");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("");
            py.AppendUnixLine("        if poll_count > 0:");
            py.AppendUnixLine("            break  # Ack/Nack  returned");
            py.AppendUnixLine("");
            // The port is closed before the result is checked, so it is released on both paths.
            py.AppendUnixLine("    sport.close()");
            py.AppendUnixLine("    sport = None");
            py.AppendUnixLine("    if tries == 0:");
            py.AppendUnixLine("        print(\"ERROR: Unable to save gain values!\")");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("");
            // AssignGain writes one value and reads it back on its own port: a set frame, a pause,
            // then a query for the same address. Success needs a decoded reply from that address
            // whose float equals the requested gain. It returns 0 on success and 1 when tries run
            // out.
            py.AppendUnixLine("def AssignGain(addr, gain, serdev, delim):");
            py.AppendUnixLine("    gain_resp = -1.0");
            py.AppendUnixLine("    sport = SerialWrapper(serdev, 625000, None)");
            py.AppendUnixLine("    tries = 3");
            py.AppendUnixLine("    resp = None");
            py.AppendUnixLine("    while tries > 0:");
            py.AppendUnixLine("        sport.sendRaw(GetSetCalMsg(addr, delim, gain))");
            // The one second pause separates the set frame from the query frame sent on the same
            // port.
            py.AppendUnixLine("        sleep(1)");
            py.AppendUnixLine("        sport.sendRaw(GetQueryMsg(addr, delim))");
            py.AppendUnixLine("        poll_count = 2");
            py.AppendUnixLine("        while poll_count > 0:");
            py.AppendUnixLine("            # readline has 1 second timeout");
            py.AppendUnixLine("            resp = sport.readescaped()");
            py.AppendUnixLine("            if resp == None:");
            py.AppendUnixLine("                poll_count -= 1");
            py.AppendUnixLine("            elif resp.address == addr:");
            py.AppendUnixLine("                gain_resp = resp.value");
            // The comparison is exact equality between the float decoded from four bytes and the
            // value passed in.
            py.AppendUnixLine("                if gain_resp == gain:");
            py.AppendUnixLine("                    print(\"Assigned gain at address \" + str(addr) + \" value \" + str(gain_resp))");
            py.AppendUnixLine("                    break");
            py.AppendUnixLine("            else:");
            py.AppendUnixLine("                tries -= 1");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("");
            py.AppendUnixLine("        if poll_count > 0:");
            py.AppendUnixLine("            break  # gain returned");
            py.AppendUnixLine("");
            py.AppendUnixLine("    sport.close()");
            py.AppendUnixLine("    sport = None");
            py.AppendUnixLine("    if tries == 0:");
            py.AppendUnixLine("        print(\"ERROR: Unable to assign gain value at address \" + str(addr) + \"!\")");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("    return 0");
            py.AppendUnixLine("");
            // AssignGains first checks M through is_valid. It then writes B to address 1 and M to
            // address 2, in that order, stopping at the first failure. The save command goes out
            // only after both values have been read back.
            py.AppendUnixLine("def AssignGains(gains, serdev, delim):");
            py.AppendUnixLine("    # Assign gain values to device");
            py.AppendUnixLine("    if gains.is_valid() == False:");
            py.AppendUnixLine("        print(\"ERROR: Invalid gain values detected. Aborting!\")");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("    if AssignGain(1, gains.B, serdev, delim) == 1:");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("    if AssignGain(2, gains.M, serdev, delim) == 1:");
            py.AppendUnixLine("        return 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("    # Now commit the gains to the EEPROM");
            py.AppendUnixLine("    return SaveGains(serdev, delim)");
            py.AppendUnixLine("");
            // QueryGain reads one value from the given address on its own binary port. gain stays
            // -1.0 unless a checked reply from that address arrives, and it returns -1 when tries
            // run out. Either value fails is_valid if it lands in M.
            py.AppendUnixLine("def QueryGain(gain_addr, serdev, delim):");
            py.AppendUnixLine("    gain = -1.0");
            py.AppendUnixLine("    sport = SerialWrapper(serdev, 625000, None)");
            py.AppendUnixLine("    tries = 3");
            py.AppendUnixLine("    resp = None");
            py.AppendUnixLine("    while tries > 0:");
            py.AppendUnixLine("        printstatus(\"Querying remote gain value at address \" + str(gain_addr) + \"...\")");
            py.AppendUnixLine("        sport.sendRaw(GetQueryMsg(gain_addr, delim))");
            py.AppendUnixLine("        poll_count = 2");
            py.AppendUnixLine("        while poll_count > 0:");
            py.AppendUnixLine("            # readline has 1 second timeout");
            py.AppendUnixLine("            resp = sport.readescaped()");
            py.AppendUnixLine("            if resp == None:");
            py.AppendUnixLine("                poll_count -= 1");
            py.AppendUnixLine("            elif resp.address == gain_addr:");
            py.AppendUnixLine("                gain = resp.value");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("            else:");
            py.AppendUnixLine("                tries -= 1");
            py.AppendUnixLine("                break");
            py.AppendUnixLine("");
            py.AppendUnixLine("        if poll_count > 0:");
            py.AppendUnixLine("            break  # gain returned");
            py.AppendUnixLine("");
            py.AppendUnixLine("    sport.close()");
            py.AppendUnixLine("    sport = None");
            py.AppendUnixLine("    if tries == 0:");
            py.AppendUnixLine("        print(\"ERROR: Unable to query existing gain value!\")");
            py.AppendUnixLine("        return -1");
            py.AppendUnixLine("    return gain");
            py.AppendUnixLine("");
            // main parses arguments, loads the firmware file if one is given, reads both gains
            // from the device, then reads the backup file or creates it. --printgains stops there.
            // Otherwise it runs UpdateFirmware when a file was given. After an update, or with
            // --assigngains, it writes gains back: the device's own values by default, the backup
            // with --forcegains, and --b or --m override either field.
            py.AppendUnixLine("def main():");
            py.AppendUnixLine("    # Constants");
            // Fixed location of the INI-style backup file, which holds the gains in section GAIN
            // under keys b and m.
            py.AppendUnixLine("    gain_file = \"/home/svcuser/gain.bak\"");
            // 0xFE frames every binary message and is the delimiter QueryResponse expects.
            py.AppendUnixLine("    DELIM = 0xFE");
            py.AppendUnixLine("    firmware_data = None");
            py.AppendUnixLine("    firmware_gains = GainPair()");
            py.AppendUnixLine("    backup_gains = GainPair()");
            py.AppendUnixLine("");
            py.AppendUnixLine("    argparser = argparse.ArgumentParser(description=\"Torch Interface Firmware Helper\")");
            py.AppendUnixLine("    argparser.add_argument('--printgains', action='store_true', help='Print firmware gains and return')");
            py.AppendUnixLine("    argparser.add_argument('--port', help='Communication Port')");
            py.AppendUnixLine("    argparser.add_argument('--firmware', help='Firmware file path')");
            py.AppendUnixLine("    argparser.add_argument('--forcegains', action='store_true', help='Force gains from backup file')");
            py.AppendUnixLine("    argparser.add_argument('--b', type=float, help='Forced b gain value')");
            py.AppendUnixLine("    argparser.add_argument('--m', type=float, help='Forced m gain value')");
            py.AppendUnixLine("    argparser.add_argument('--assigngains', action='store_true', help='Assign gain values')");
            py.AppendUnixLine("");
            py.AppendUnixLine("    args = argparser.parse_args()");
            // The port name is passed to every SerialWrapper the script opens.
            py.AppendUnixLine("    serdev = args.port");
            py.AppendUnixLine("");
            py.AppendUnixLine("    print(\"SOLSAREL TINT BL using port \" + serdev)");
            py.AppendUnixLine("");
            py.AppendUnixLine("    if args.firmware != None:");
            py.AppendUnixLine("        try:");
            // A firmware file that cannot be opened makes main return 1 before any serial traffic.
            py.AppendUnixLine("            file_handle = open(args.firmware, mode=\"rb\")");
            py.AppendUnixLine("        except:");
            py.AppendUnixLine("            print(\"ERROR: Unable to open \" + str(args.firmware))");
            py.AppendUnixLine("            return 1");
            py.AppendUnixLine("");
            py.AppendUnixLine("        rawdata = bytearray(file_handle.read())");
            py.AppendUnixLine("");
            py.AppendUnixLine("        file_handle.close()");
            py.AppendUnixLine("        firmware_data = FirmwareFile(rawdata)");
            py.AppendUnixLine("");
            py.AppendUnixLine("    # Query the gains saved in device EEPROM");
            // The gains are read before any update so they can be written back afterwards. Each
            // QueryGain call opens and closes its own port.
            py.AppendUnixLine("    firmware_gains.B = QueryGain(1, serdev, DELIM)");
            py.AppendUnixLine("    firmware_gains.M = QueryGain(2, serdev, DELIM)");
            py.AppendUnixLine("    firmware_gains.M = QueryGain(2, serdev, DELIM)");
            py.AppendUnixLine("    firmware_gains.print_gains(\"Firmware Gains:\", \"firm_\")");
            py.AppendUnixLine("");
            py.AppendUnixLine("    parser = ConfigParser.SafeConfigParser()");
            py.AppendUnixLine("    section='GAIN'");
            py.AppendUnixLine("    b_label='b'");
            py.AppendUnixLine("    m_label='m'");
            // An existing backup file is only read, never rewritten. A missing key leaves that
            // backup field at -1.
            py.AppendUnixLine("    if path.exists(gain_file): # Backup Gains are specified in a file");
            py.AppendUnixLine("        parser.read(gain_file)");
            py.AppendUnixLine("        if parser.has_option(section, b_label) == True:");
            py.AppendUnixLine("\t\t       backup_gains.B = float(parser.get(section, b_label))");
            py.AppendUnixLine("        if parser.has_option(section, m_label) == True:");
            py.AppendUnixLine("            backup_gains.M = float(parser.get(section, m_label))");
            py.AppendUnixLine("        backup_gains.print_gains(\"Backup File Gains:\", \"back_\")");
            // Without a backup file, one is written only when the device's M passes is_valid. The
            // backup pair then copies the device values; otherwise it stays at -1 and -1.
            py.AppendUnixLine("    else: # Save the gains if this is first update, and only if they're valid");
            py.AppendUnixLine("        if(firmware_gains.is_valid() == True):");
            py.AppendUnixLine("            parser.add_section(section)");
            py.AppendUnixLine("            parser.set(section, b_label, str(firmware_gains.B))");
            py.AppendUnixLine("            parser.set(section, m_label, str(firmware_gains.M))");
            py.AppendUnixLine("            f = open(gain_file, \"w\")");
            py.AppendUnixLine("            parser.write(f)");
            py.AppendUnixLine("            f.close()");
            py.AppendUnixLine("            backup_gains.B = firmware_gains.B");
            py.AppendUnixLine("            backup_gains.M = firmware_gains.M");
            py.AppendUnixLine("            print(\"Saved existing gains to gain.bak\")");
            py.AppendUnixLine("        else:");
            py.AppendUnixLine("            print(\"Skip saving invalid gains to backup file\")");
            py.AppendUnixLine("");
            // --printgains returns 0 only after the backup handling above, so it can still create
            // the backup file.
            py.AppendUnixLine("    if args.printgains != None and args.printgains == True:");
            py.AppendUnixLine("        return 0");
            py.AppendUnixLine("");
            py.AppendUnixLine("    # Update firmware if requested");
            py.AppendUnixLine("    if firmware_data != None:");
            py.AppendUnixLine("        if UpdateFirmware(serdev, firmware_data) == 1:");
            py.AppendUnixLine("            return 1");
            py.AppendUnixLine("        print(\"SOLSAREL TINT BL upload complete. Power cycle before continuing.\")");
            py.AppendUnixLine("");
            // With no firmware file and no --assigngains, the script ends here without writing any
            // gains.
            py.AppendUnixLine("    if firmware_data == None and (args.assigngains == None or args.assigngains == False):");
            py.AppendUnixLine("        return 0");
            py.AppendUnixLine("");
            // desired_gains is bound to the same GainPair object, not a copy. The --b and --m
            // overrides therefore change firmware_gains, or backup_gains with --forcegains, in
            // place.
            py.AppendUnixLine("    desired_gains = firmware_gains");
            py.AppendUnixLine("    if args.forcegains != None and args.forcegains == True:");
            py.AppendUnixLine("        desired_gains = backup_gains");
            py.AppendUnixLine("    if args.b != None:");
            py.AppendUnixLine("        desired_gains.B = args.b");
            py.AppendUnixLine("    if args.m != None:");
            py.AppendUnixLine("        desired_gains.M = args.m");
            py.AppendUnixLine("    AssignGains(desired_gains, serdev, DELIM)");
            py.AppendUnixLine("");
            py.AppendUnixLine("    return 0");
            py.AppendUnixLine("");
            // When the file runs as a script, main's return value becomes the process exit status.
            py.AppendUnixLine("if __name__ == \"__main__\":");
            py.AppendUnixLine("    sys.exit(main())");

            // The assembled script is returned as one string; every call rebuilds it from the
            // start.
            return py.ToString();
        }
    }
}
