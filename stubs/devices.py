#!/usr/bin/env python3
"""Stand-in for the embedded network products that the recovery tool finds and updates.

One process plays several devices, written from the tool's own callers (LocalRequestHandler,
UdapDatagram, UcpDatagram, NetworkInterfaceUpdateService, TFTPSession):
- UDAP on UDP 17784: discover (method 1), get IP (2) and set IP (3) with the hash-challenge password;
  a device in emergency mode applies a set IP without answering it;
- TFTP on port 69 of each device's address: a write request with options, answered from a new
  transfer port as TFTP servers do, the file kept in --store;
- HTTP on port 80: GET /tftp_enable.cgi?pwd=X, which opens TFTP on a device that is not in
  emergency mode.
It runs as root in the devices' network namespace that stubs/netns.sh makes, and puts each device's
address on --iface (as a /32 beside the interface's own address), moving it when the device takes
a new one.
"""
import argparse
import hashlib
import http.server
import os
import selectors
import socket
import struct
import subprocess
import threading
import urllib.parse

UDAP_PORT = 17784
UDAP_TYPE_UCP = 0xC001
UCP_CLASS = 0x00010001
ENCODING_RAW, ENCODING_ETHERNET, ENCODING_UDP = 0, 1, 2
DISCOVER, GET_IP, SET_IP = 1, 2, 3
ERROR_NONE, ERROR_BAD_PASSWORD, ERROR_LOGIN_NEEDED = 0, 1, 2
TFTP_WRQ, TFTP_DATA, TFTP_ACK, TFTP_ERROR, TFTP_OACK = 2, 3, 4, 5, 6


class Device:
    def __init__(self, mac, address, code, name, type_name, serial, password=""):
        self.mac = bytes.fromhex(mac.replace(":", ""))
        self.address = address
        self.mask = "255.255.255.0"
        self.gateway = address.rsplit(".", 1)[0] + ".1"
        self.dhcp = False
        self.code = code
        self.name = name
        self.type_name = type_name
        self.serial = serial
        self.password = password
        self.hash_code = b""
        self.tftp_enabled = code == 0
        self.tftp_socket = None
        self.transfer_sockets = []

    @property
    def id(self):
        return self.mac.hex().upper()


# Code 0 is emergency mode, the only devices the products page lists without advanced features.
DEVICES = [
    Device("02:00:00:00:00:%02X" % n, "10.77.0.%d" % (8 + n), 0, "Emergency device %d" % n,
           "Boot_FW%d_1.%d.%d_bin" % (100 + n % 3, n % 2, 8 + n), "SN-E%03d" % n)
    for n in range(1, 13)
] + [
    Device("02:00:00:00:01:01", "10.77.0.30", 113, "Firmware device", "AirXroad_FW113_2.1.0_bin", "SN-C001", "secret"),
    Device("02:00:00:00:01:02", "10.77.0.40", 113, "Network device", "AirXroad_FW113_2.1.0_bin", "SN-C002"),
    Device("02:00:00:00:01:03", "10.77.0.41", 113, "Locked network device", "AirXroad_FW113_2.1.0_bin", "SN-C003", "admin1"),
    Device("02:00:00:00:01:04", "10.77.0.42", 113, "Locked device", "AirXroad_FW113_2.1.0_bin", "SN-C004", "admin1"),
    Device("02:00:00:00:01:05", "10.77.0.43", 113, "DHCP device", "AirXroad_FW113_2.1.0_bin", "SN-C005"),
]


def tlv(code, data):
    return bytes([code, len(data)]) + data


def read_tlvs(data):
    """Code, length, value arguments until a zero code or the end of the data."""
    arguments, index = {}, 0
    while index + 2 <= len(data) and data[index] != 0:
        length = data[index + 1]
        arguments[data[index]] = data[index + 2:index + 2 + length]
        index += 2 + length
    return arguments


class Devices:
    def __init__(self, iface, store):
        self.iface = iface
        self.store = store
        self.selector = selectors.DefaultSelector()
        self.udap = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        self.udap.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        self.udap.setsockopt(socket.SOL_SOCKET, socket.SO_BROADCAST, 1)
        self.udap.bind(("0.0.0.0", UDAP_PORT))
        self.selector.register(self.udap, selectors.EVENT_READ, None)
        for device in DEVICES:
            self.take_address(device, device.address)

    def take_address(self, device, address):
        for old in ([device.tftp_socket] if device.tftp_socket else []) + device.transfer_sockets:
            self.selector.unregister(old)
            old.close()
        device.transfer_sockets = []
        if device.tftp_socket:
            if not any(other is not device and other.address == device.address for other in DEVICES):
                subprocess.run(["ip", "addr", "del", device.address + "/32", "dev", self.iface], check=False)
        device.address = address
        subprocess.run(["ip", "addr", "replace", address + "/32", "dev", self.iface], check=True)
        device.tftp_socket = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        device.tftp_socket.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        device.tftp_socket.bind((address, 69))
        self.selector.register(device.tftp_socket, selectors.EVENT_READ, (device, None))

    def run(self):
        print("devices ready: " + ", ".join(d.address for d in DEVICES), flush=True)
        while True:
            for key, _ in self.selector.select():
                packet, sender = key.fileobj.recvfrom(65536)
                if key.data is None:
                    self.on_udap(packet)
                else:
                    self.on_tftp(*key.data, key.fileobj, packet, sender)

    # UDAP: 20-byte header (destination, source, sequence, type) then the UCP payload.
    def on_udap(self, packet):
        if len(packet) < 27:
            return
        destination, source, sequence = packet[0:8], packet[8:16], packet[16:18]
        if struct.unpack(">H", source[0:2])[0] != ENCODING_UDP:
            return
        reply_to = (socket.inet_ntoa(source[2:6]), struct.unpack(">H", source[6:8])[0])
        method = struct.unpack(">H", packet[25:27])[0]
        arguments = packet[27:]
        if method == DISCOVER and destination[1] == ENCODING_RAW:
            targets = DEVICES
        elif destination[1] == ENCODING_ETHERNET:
            targets = [d for d in DEVICES if d.mac == destination[2:8]]
        else:
            return
        for device in targets:
            if method == DISCOVER:
                self.reply(device, reply_to, source, sequence, method,
                           tlv(2, device.name.encode()) + tlv(3, device.type_name.encode())
                           + self.ip_settings(device) + tlv(9, struct.pack(">H", device.code))
                           + tlv(76, device.serial.encode()))
            elif method == GET_IP:
                self.reply(device, reply_to, source, sequence, method, self.ip_settings(device))
            elif method == SET_IP and len(arguments) >= 13:
                self.on_set_ip(device, reply_to, source, sequence, arguments)

    def ip_settings(self, device):
        return (tlv(4, bytes([device.dhcp])) + tlv(5, socket.inet_aton(device.address))
                + tlv(6, socket.inet_aton(device.mask)) + tlv(7, socket.inet_aton(device.gateway)))

    def on_set_ip(self, device, reply_to, source, sequence, arguments):
        address, mask, gateway = (socket.inet_ntoa(arguments[i:i + 4]) for i in (0, 4, 8))
        dhcp = arguments[12] != 0
        credentials = read_tlvs(arguments[13:])
        error = ERROR_NONE
        if device.password:
            if not credentials.get(13):
                device.hash_code = os.urandom(8)
                error = ERROR_LOGIN_NEEDED
            else:
                expected = device.password.encode()
                if device.hash_code:
                    expected = hashlib.md5(expected + device.hash_code).digest()
                if credentials.get(14) != expected:
                    error = ERROR_BAD_PASSWORD
        challenge = tlv(12, device.hash_code) if error == ERROR_LOGIN_NEEDED else b""
        if device.code != 0:
            self.reply(device, reply_to, source, sequence, SET_IP, tlv(11, bytes([error])) + challenge)
        if error == ERROR_NONE:
            device.hash_code = b""
            device.dhcp = dhcp
            if not dhcp:
                device.mask, device.gateway = mask, gateway
                if address != device.address:
                    self.take_address(device, address)

    def reply(self, device, reply_to, source, sequence, method, arguments):
        header = b"\x00\x02" + source[2:8] + struct.pack(">H", ENCODING_ETHERNET) + device.mac
        header += sequence + struct.pack(">H", UDAP_TYPE_UCP)
        ucp = b"\x00" + struct.pack(">IH", UCP_CLASS, method) + arguments
        self.udap.sendto(header + ucp, reply_to)

    # TFTP write requests (RFC 1350) with the blksize, tsize and timeout options (RFC 2347-2349).
    # Port 69 takes the request; the rest of the transfer goes through a new port of the device.
    def on_tftp(self, device, transfer, sock, packet, sender):
        opcode = struct.unpack(">H", packet[0:2])[0]
        if opcode == TFTP_WRQ and transfer is None:
            if not device.tftp_enabled:
                sock.sendto(struct.pack(">HH", TFTP_ERROR, 2) + b"TFTP not enabled\x00", sender)
                return
            fields = packet[2:].split(b"\x00")
            options = dict(zip(fields[2:-1:2], fields[3:-1:2]))
            transfer = {"blksize": int(options.get(b"blksize", b"512")), "next": 1, "data": bytearray(), "client": sender}
            transfer_socket = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
            transfer_socket.bind((device.address, 0))
            device.transfer_sockets.append(transfer_socket)
            self.selector.register(transfer_socket, selectors.EVENT_READ, (device, transfer))
            accepted = b"".join(name + b"\x00" + value + b"\x00" for name, value in options.items())
            transfer_socket.sendto(struct.pack(">H", TFTP_OACK) + accepted, sender)
        elif opcode == TFTP_DATA and transfer is not None and sender == transfer["client"]:
            block = struct.unpack(">H", packet[2:4])[0]
            if block == transfer["next"] & 0xFFFF:
                transfer["data"] += packet[4:]
                transfer["next"] += 1
            if len(packet) - 4 < transfer["blksize"]:
                with open(os.path.join(self.store, device.id + ".bin"), "wb") as stored:
                    stored.write(transfer["data"])
            sock.sendto(struct.pack(">HH", TFTP_ACK, block), sender)


class EnableHandler(http.server.BaseHTTPRequestHandler):
    """GET /tftp_enable.cgi?pwd=X: X is the upper-case hex MD5 of the password followed by "T"."""

    def do_GET(self):
        local_address = self.connection.getsockname()[0]
        device = next((d for d in DEVICES if d.address == local_address), None)
        url = urllib.parse.urlparse(self.path)
        if device is None or url.path != "/tftp_enable.cgi":
            self.send_error(404)
            return
        given = urllib.parse.parse_qs(url.query).get("pwd", [""])[0]
        expected = hashlib.md5((device.password + "T").encode()).hexdigest().upper()
        body = b""
        if given == expected:
            device.tftp_enabled = True
        else:
            body = b"Invalid password"
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--iface", required=True, help="interface that carries the devices' addresses")
    parser.add_argument("--store", required=True, help="folder where each device keeps its received file")
    args = parser.parse_args()
    os.makedirs(args.store, exist_ok=True)
    devices = Devices(args.iface, args.store)
    http_server = http.server.ThreadingHTTPServer(("0.0.0.0", 80), EnableHandler)
    threading.Thread(target=http_server.serve_forever, daemon=True).start()
    devices.run()


if __name__ == "__main__":
    main()
