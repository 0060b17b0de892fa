// Stand-in for the game's config server: emits "Config" with { config: <base64 of the config data file> }
// to each socket.io client that connects. Usage: node server.js [config file]; CONFIG_HOST, CONFIG_PORT.
const fs = require('fs');
const http = require('http');
const path = require('path');
const { Server } = require('socket.io');

const file = process.argv[2] || path.join(__dirname, '../../Assets/config.json');
const host = process.env.CONFIG_HOST || '127.0.0.1';
const port = parseInt(process.env.CONFIG_PORT || '3000', 10);

const httpServer = http.createServer();
new Server(httpServer).on('connection', (socket) => {
  console.log('config server: client connected');
  socket.emit('Config', { config: fs.readFileSync(file).toString('base64') });
});
httpServer.listen(port, host, () => {
  console.log(`config server: listening on ${host}:${port}, serving ${file}`);
});
